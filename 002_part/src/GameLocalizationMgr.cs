/*
 * Registers the primary, secondary and third font names for the current language. The defaults are
 * "LuckiestGuy" and "FontRoboto-Medium". For ru the primary becomes "FontRussoOne", and for ko all
 * three become "FontKoreanGulimhead".
 */
using UnityEngine;
using System;

[Serializable]
public class GameLocalizationMgr : LocalizationMgr
{
    protected override void InitFontNames()
	{
		// Default fonts
		string sPrimaryName = "LuckiestGuy";
		string sSecondaryName = "FontRoboto-Medium";
		string sThirdName = "FontRoboto-Medium";
		
		// Language dependant font override
		switch (Mgr<LocalizationMgr>.inst.language)
		{
		case Language.ru:
			sPrimaryName = "FontRussoOne";
			sSecondaryName = "FontRoboto-Medium";
			sThirdName = "FontRoboto-Medium";
			break;

		case Language.ko:
			sPrimaryName = "FontKoreanGulimhead";
			sSecondaryName = "FontKoreanGulimhead";
			sThirdName = "FontKoreanGulimhead";
			break;
		}
		
		RegisterFont(FontType.FONT_PRIMARY, sPrimaryName);
		RegisterFont(FontType.FONT_SECONDARY, sSecondaryName);
		RegisterFont(FontType.FONT_THIRD, sThirdName);
	}
}
