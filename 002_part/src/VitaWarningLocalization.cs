/*
 * Switches a warning sprite to the version for the current NGUI language when the component
 * starts.
 */
using UnityEngine;

[System.Serializable]
public class VitaWarningLocalization : MonoBehaviour
{
    public virtual void Start () {
        LocalizeVoucher();
    }

    public virtual void LocalizeVoucher() {
        string language = Localization.language;
        UISprite warning = (UISprite)gameObject.GetComponent(typeof(UISprite));
        // Only a UISprite whose name starts with "Vitawarning_" is changed; the check is ordinal
        // and case-sensitive.
        if ((warning) && (warning.spriteName.StartsWith("Vitawarning_", System.StringComparison.Ordinal))){
            // Three language names are mapped to sprite suffixes, and any other name is used as it
            // is. For example, "EnglishUK" gives "Vitawarning_English".
            if(language == "SpanishLatinAmerica"){
                language = "Spanish";
            } else if(language == "EnglishUK") {
                language = "English";
            } else if(language == "Brazil") {
                language = "Portuguese";
            }
            warning.spriteName = "Vitawarning_"+language;
        }
    }
}
