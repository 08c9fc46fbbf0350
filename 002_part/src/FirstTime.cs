using UnityEngine;
using System;

/// <summary>
/// Empty behaviour; it holds no state and its methods do nothing.
/// </summary>
[Serializable]
public class FirstTime : MonoBehaviour
{
	// Use this for initialization
	public virtual void Start () {
	
	}
	
	// Update is called once per frame
	public virtual void Update () {
	
	}
	
	public virtual void Main () {
	}
}
