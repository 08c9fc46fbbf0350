/*
 * Label holder; ShowText writes the given string into txtDamage, and Start does nothing.
 */
using System;
using UnityEngine;


[System.Serializable]
public class DamageText : MonoBehaviour
{
	public UILabel 		txtDamage;
	
	
	public DamageText()
	{
	}
	
	public virtual void ShowText( string sText )
	{
		txtDamage.text = sText;
	}
	
	public virtual void Start()
	{
	}
	
}
