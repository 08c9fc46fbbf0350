/*
 * Localizes a UILabel on the same object. Awake fetches the label, and Start sets the font for
 * fontType and, when textKey is set, the looked-up text.
 */
using UnityEngine;

[System.Serializable]
public class UILocalizationHelper : MonoBehaviour
{
	public LocalizationMgr.FontType fontType = LocalizationMgr.FontType.FONT_PRIMARY;
	public string textKey = string.Empty;
	protected UILabel m_kLabel;
	
	protected virtual void Awake()
	{
		m_kLabel = gameObject.GetComponent<UILabel>();
	}
	
	protected virtual void Start()
	{
		UIFont font = Mgr<LocalizationMgr>.inst.GetFontName(fontType);
		m_kLabel.ambigiousFont = font;
		
		// An empty key keeps the label's existing text and changes only the font.
		if (textKey != string.Empty)
			m_kLabel.text = Mgr<LocalizationMgr>.inst.StringLookup(textKey);
	}
}
