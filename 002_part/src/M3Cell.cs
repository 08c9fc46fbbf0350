using UnityEngine;

/// <summary>
/// Empty behaviour with no logic of its own.
/// </summary>
[System.Serializable]
public class M3Cell : MonoBehaviour
{

    // Use this for initialization
    public virtual void  Start()
    {

    }
	
    // Update is called once per frame
    public virtual void  Update()
    {
	
    }

	public virtual void Main(){}
}
