/*
 * Unity component that loads combat.json through the shared model on Start; its event and Update
 * hooks are empty overridable virtuals.
 */
using UnityEngine;

[System.Serializable]
public class M3Sim : MonoBehaviour 
{
    public M3Stats m_stats;
    
	public virtual void  Start ()
	{
	    M3Model.instance.LoadConfig("combat.json");	    
	}

    public virtual void OnEvent( EventData kEvent )
    {
    }
    public virtual void OnM3Event( string kEvent )
    {
    }
    public virtual void OnM3EventTwo( string kEvent )
    {
    }
    public virtual void Update()
    {
    }
}
