/*
 * Wraps the Localization service. OnInit picks the UI language from the platform's preferred
 * language name, falling back to English, then chooses a plural rule and loads fonts. Pluralize
 * asks the chosen rule for a form index, splits the looked-up string on '|' into forms cached per
 * key, and substitutes @count@ and any @key@ placeholders from a hashtable. The region and
 * language getters turn unknown values into america and en_us.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;

[Serializable]
public class LocalizationMgr : Mgr<LocalizationMgr> {

    protected Localization m_kLocalization;
    protected System.Collections.Generic.Dictionary<FontType, UIFont> m_dFontDictionary;
    protected Region m_region = Region.unknown;
    protected Language m_language = Language.unknown;
    protected System.Collections.Generic.Dictionary<string, string[]> m_dPlurals;
    protected ICallable m_pluralize;
    /// <summary>
    /// Maps preferred-language names from the platform plugin to the internal Language value; the
    /// matching name is also what gets assigned to Localization.language, and names absent here
    /// fall back to English.
    /// </summary>
    protected System.Collections.Hashtable validLanguages = new System.Collections.Hashtable {
        { "English", Language.en_us },
        { "EnglishUK", Language.en_uk },
        { "French", Language.fr },
        { "Dutch", Language.nl },
        { "German", Language.de },
        { "Italian", Language.it },
        { "Portuguese", Language.pt_eu },
        { "Brazil", Language.pt_br },
        { "Russian", Language.ru },
        { "Spanish", Language.es_eu },
        { "SpanishLatinAmerica", Language.es_la },
        { "Polish", Language.pl }
    };

    public LocalizationMgr() : base(){
        m_dFontDictionary = new System.Collections.Generic.Dictionary<FontType, UIFont>();
        // Gives a working plural rule before OnInit runs.
        m_pluralize = new PluralFormCallable(this.PluralForm_default);
    }

    public override void OnInit() {
        base.OnInit();
        m_kLocalization = Localization.instance;
        string preferredLanguage = GetPreferredLanguage();
        if (validLanguages.ContainsKey(preferredLanguage)) {
            Localization.language = preferredLanguage;
            m_language = (Language)validLanguages[preferredLanguage];
        } else{
            // The enum name yields the string "English", the same name the table uses for en_us.
            Localization.language = SystemLanguage.English.ToString();
            m_language = Language.en_us;
        };
        // Must follow the language assignment above because the plural rule is chosen from
        // m_language.
        InitPluralize();
        InitFontNames();
    }

    protected virtual string GetPreferredLanguage() {
        return SydeLixPlugin.GetPreferredLanguage();
    }

    /// <summary>
    /// Nothing in this class sets m_region, so the getter yields america unless a subclass assigns
    /// it.
    /// </summary>
    public virtual Region region{
        get{
            if (m_region == Region.unknown) {
                m_region = Region.america;
            }
            return m_region;
        }
    }

    /// <summary>
    /// Lazily replaces unknown with en_us, so reading before OnInit also writes the field.
    /// </summary>
    public virtual Language language{
        get{
            if (m_language == Language.unknown) {
                m_language = Language.en_us;
            }
            return m_language;
        }
    }

    protected virtual void RegisterFont(FontType eFontType,string strFontResourceName) {
        // Adding first and then assigning keeps a repeat registration from throwing; a failed load
        // stores null.
        if (!(m_dFontDictionary.ContainsKey(eFontType))) {
            m_dFontDictionary.Add(eFontType, null);
        }
        m_dFontDictionary[eFontType] = Resources.Load("Fonts/" + strFontResourceName,typeof(UIFont)) as UIFont;
    }

    /// <summary>
    /// Empty here, so GetFontName throws KeyNotFoundException for any font type unless a subclass
    /// registers fonts.
    /// </summary>
    protected virtual void InitFontNames() {
    }

    public virtual UIFont GetFontName(FontType eFontType) {
        return m_dFontDictionary[eFontType];
    }

    protected virtual void InitPluralize() {
        m_dPlurals = new System.Collections.Generic.Dictionary<string, string[]>();
        // The default rule also covers languages not listed below, such as nl and it.
        m_pluralize = new PluralFormCallable(this.PluralForm_default);
        if (m_language == Language.en_us || m_language == Language.en_uk || m_language == Language.es_eu || m_language == Language.es_la || m_language == Language.de) {
            m_pluralize = new PluralFormCallable(this.PluralForm_default);
        } else if (m_language == Language.ja || m_language == Language.ko || m_language == Language.zh) {
            m_pluralize = new PluralFormCallable(this.PluralForm_none);
        } else if (m_language == Language.fr || m_language == Language.pt_eu || m_language == Language.pt_br) {
            m_pluralize = new PluralFormCallable(this.PluralForm_greaterThan1);
        } else if (m_language == Language.ru) {
            m_pluralize = new PluralFormCallable(this.PluralForm_ru);
        } else if (m_language == Language.pl) {
            m_pluralize = new PluralFormCallable(this.PluralForm_pl);
        }
    }

    /// <summary>
    /// Index 0 for exactly one, 1 otherwise, so zero takes the plural form.
    /// </summary>
    protected virtual uint PluralForm_default(uint count) {
        if(count == 1){
            return 0;
        }
        else{
            return 1;
        };
    }

    protected virtual uint PluralForm_none(uint count) {
        return 0;
    }

    /// <summary>
    /// Zero and one share form 0.
    /// </summary>
    protected virtual uint PluralForm_greaterThan1(uint count) {
        if(count < 2){
            return 0;
        }
        else{
            return 1;
        };
    }

    protected virtual uint PluralForm_ru(uint count) {
        // Returns 0 for 1, 21, 31...; 1 for 2-4, 22-24...; otherwise 2 (0, 5-20, 25-30, 111...).
        return (uint)(((((count % 10) == 1) & ((count % 100) != 11))? 0 : (((((count % 10) >= 2) & ((count % 10) <= 4)) & !(((count % 100) >= 10) & ((count % 100) < 20)))? 1 : 2)));
    }

    /// <summary>
    /// Like the Russian rule except that only exactly 1 gets form 0: 21 gives 2, 22 gives 1, 12
    /// gives 2.
    /// </summary>
    protected virtual uint PluralForm_pl(uint count) {
        if (count == 1) {
            return 0;
        } else if ((((count % 10) >= 2) & ((count % 10) <= 4)) & !(((count % 100) >= 10) & ((count % 100) < 20))) {
            return 1;
        } else {
            return 2;
        };
    }

    public virtual string Pluralize(uint count,string strKey) {
        return Pluralize(count, strKey, null);
    }

    public virtual string Pluralize(uint count,string strKey,System.Collections.Hashtable kData) {
        // The callable returns a boxed uint, unboxed back here.
        uint nIndex = (uint)m_pluralize.Call(new object[] { count });
        string[] tokenArray = null;
        // Split results are cached per key until InitPluralize replaces the dictionary.
        if (m_dPlurals.ContainsKey(strKey)) {
            tokenArray = m_dPlurals[strKey];
        } else {
            tokenArray = StringLookup(strKey).Split(new char[] { '|' });
            m_dPlurals[strKey] = tokenArray;
        };
        string strString = null;
        // An index beyond the available forms falls back to the first; e.g. Russian count 5 with a
        // two-form string "file|files" gives index 2 and yields "file".
        if (nIndex < tokenArray.Length) {
            strString = tokenArray[(int)nIndex];
        } else {
            strString = tokenArray[0];
        };
        // @count@ is replaced before the caller's data, so a kData key named count has no effect.
        strString = strString.Replace("@count@", count.ToString());
        if (null != kData) {
            foreach (var key in kData.Keys) {
                strString = strString.Replace("@" + key + "@", kData[key].ToString());
            };
        };
        return strString;
    }

    public virtual string StringLookup(string key) {
        return Localization.Get(key);
    }

    public virtual string StringLookup(string key,System.Collections.Hashtable kData) {
        string result;
        // Before OnInit stores the Localization instance, the key itself is returned without
        // substitution.
        if (null == m_kLocalization) {
            result = key;
        } else {
            string strString = Localization.Get(key);
            if (null != kData) {
                foreach (var k in kData.Keys) {
                    strString = strString.Replace("@" + k + "@", kData[k].ToString());
                };
            };
            result = strString;
        };
        return result;
    }

    public virtual bool AddKey(string language,string key,string text) {
        DebugInternal.LogWarning("AddKey " + language + " " + key + " = " + text);
        // Stores the text only when the given language is the active one; otherwise the
        // short-circuit skips AddKey and returns false.
        return Localization.language == language && m_kLocalization.AddKey(key, text);
    }

    public virtual bool HasKey(string key) {
        return Localization.Exists(key);
    }

    public virtual string DumpNotFound() {
        return string.Empty;
    }

    public virtual void ClearNotFound() {
    }

    /// <summary>
    /// Adapts a uint-to-uint rule to ICallable; args[0] must be a boxed uint or the cast throws.
    /// </summary>
    protected class PluralFormCallable : ICallable {
        private readonly Func<uint, uint> m_form;

        public PluralFormCallable(Func<uint, uint> form) {
            m_form = form;
        }

        public object Call(object[] args) {
            return m_form((uint)args[0]);
        }
    }

    [Serializable]
    public enum FontType {
        FONT_PRIMARY = 0,
        FONT_SECONDARY = 1,
        FONT_THIRD = 2
    }

    /// <summary>
    /// OnInit never selects ja, ko or zh because validLanguages has no name mapped to them.
    /// </summary>
    [Serializable]
    public enum Language {
        unknown = 0,
        en_us = 1,
        en_uk = 2,
        nl = 3,
        fr = 4,
        de = 5,
        it = 6,
        ja = 7,
        pt_eu = 8,
        pt_br = 9,
        ru = 10,
        es_eu = 11,
        es_la = 12,
        pl = 13,
        ko = 14,
        zh = 15,
        total = 16
    }

    [Serializable]
    public enum Region {
        unknown = 0,
        america = 1,
        europe = 2,
        japan = 3,
        asia = 4,
        total = 5
    }
}
