/*
 * Picks the title sprite from the current language: "title_russian" for Russian, "title_english"
 * for everything else.
 */
using System;
using UnityEngine;

[System.Serializable]
public class LogoLocalization : MonoBehaviour
{
	public UISprite kTextSprite;

	public virtual void Start()
	{
		string sLanguage = Localization.language;	
		
		string sName = "title_english";
		if(sLanguage == "Russian") sName = "title_russian";
		kTextSprite.spriteName = sName;
	}

}
