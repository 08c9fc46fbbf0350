/*
 * Swaps a voucher sprite for its language variant. At Start, if the object's UISprite name begins
 * with vouc, it becomes voucher_ plus the current language, with three regional names folded into
 * base ones.
 */
using UnityEngine;

[System.Serializable]
public class VoucherLocalization : MonoBehaviour
{
	public virtual void Start()
	{
		LocalizeVoucher();
	}
	
	public virtual void LocalizeVoucher()
	{	
		string lang = Localization.language;
		
		UISprite sprite = ((UISprite)gameObject.GetComponent(typeof(UISprite)));
		if (sprite)
		{
			if (sprite.spriteName.StartsWith("vouc", System.StringComparison.Ordinal))
			{
				// Example: SpanishLatinAmerica gives voucher_Spanish, and any unlisted language
				// name is used unchanged.
				if (lang=="SpanishLatinAmerica")
					lang = "Spanish";
				else if (lang=="EnglishUK")
					lang = "English";
				else if (lang=="Brazil")
					lang = "Portuguese";
					
				sprite.spriteName = "voucher_" + lang;
			}
		}
	}
}
