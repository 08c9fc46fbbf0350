/*
 * Fills one legend row by showing the given atlas sprite and looking up its name and description
 * text under keys built from the sprite name. For example, Legend_ plus the name gives the title
 * key.
 */
using System;

using Boo.Lang.Runtime;
using UnityEngine;

[Serializable()]
public class LegendItem : MonoBehaviour
{
	public UISprite m_kSprite;
	public UILabel m_kName;
	public UILabel m_kDesc;
	
	public virtual void Start()
	{
	}
	
	virtual public void SetInfo( string sSpriteName, UIAtlas sAtlas )
	{
		m_kSprite.atlas = sAtlas;
		m_kSprite.spriteName = sSpriteName;
		// The sprite already shows the original name, so this substitution affects only the two
		// text lookup keys.
		if (sSpriteName == "fpNomNom0007")
		{
			sSpriteName = "shopIcon_FeedingFrenzy";
		}
		m_kName.text = Mgr<LocalizationMgr>.inst.StringLookup(RuntimeServices.op_Addition("Legend_",sSpriteName));
		m_kDesc.text = Mgr<LocalizationMgr>.inst.StringLookup(RuntimeServices.op_Addition("Legend_Desc_",sSpriteName));
	}
}
