/*
 * Builds the scrolling credits page. StartScene fills the title and legal labels, then reads the
 * credits_English text resource line by line into a list of CreditsData entries, each tagged with
 * a category taken from a bracketed prefix. It then starts the ComposeList coroutine, which
 * creates one label per entry under the scroll view and stacks them downward. When all are placed,
 * it resets the scroll view. Cancel returns to the options subnav.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

/// <summary>
/// One parsed credits line. Its category decides which prefab and scale ComposeList uses, and
/// m_text is the label text with any tag removed.
/// </summary>
[Serializable]
public class CreditsData
{
    [Serializable]
    public enum Category
    {
        Header1,
        Header2,
        Name,
        Title,
        Spacing
    }

    public CreditsData.Category m_category;

    public string m_text;

    public CreditsData(CreditsData.Category category, string text)
    {
        m_text = text;
        m_category = category;
    }
}

[Serializable]
public class CreditsScene : RBWindow
{
    public UILabel m_tTitle;

    public UILabel m_tLegalText;

    public Transform kHeader1;

    public Transform kHeader2;

    public Transform kText;

    public UIScrollView kScrollList;

    public UIPanel kScrollPanel;

    /// <summary>
    /// Vertical gap in local units, added below each label's height when stacking entries.
    /// </summary>
    protected int iSpacer = 20;

    /// <summary>
    /// Rebuilt empty on every StartScene call, so entries from an earlier run are not kept.
    /// </summary>
    protected List<CreditsData> m_data;

    public CreditsScene()
    {
        m_sPageName = SceneName.CREDITS;
    }

    public override void Start()
    {
        M3Model.instance.GetAnalytics().SubmitAnalytics(M3Analytics.GA_DESIGN, "SceneCredits");
    }

    public override void StartScene()
    {
        m_tTitle.text = Mgr<LocalizationMgr>.inst.StringLookup("creditsTitle");
        m_tLegalText.text = Mgr<LocalizationMgr>.inst.StringLookup("legalText");
        m_data = new List<CreditsData>() { };
        // If the resource is missing, the list stays empty and ComposeList creates nothing but
        // still resets the scroll view.
        TextAsset kData = (TextAsset) Resources.Load("credits_English", typeof(TextAsset));
        if ((bool) kData)
        {
            string[] lines = kData.text.Split('\n');
            string kLineString = null;
            CreditsData.Category CatEnum = default(CreditsData.Category);
            string kDataText = null;
            foreach (object line in lines)
            {
                kLineString = (string) line;
                // Strips carriage returns so text with CRLF line endings splits into the same
                // lines, and so a blank CRLF line counts as empty.
                kLineString = kLineString.Replace("\r", string.Empty);
                // A blank line becomes a Spacing entry with empty text.
                if (Extensions.get_length(kLineString) == 0)
                {
                    CatEnum = CreditsData.Category.Spacing;
                    kDataText = string.Empty;
                }
                else if (kLineString[0] == '[')
                {
                    // The substring offsets match the tag lengths, so the tag must sit at the
                    // start of the line. For example, "[header]Team" gives Header1 with text
                    // "Team", and "[Title]Lead" gives Title with "Lead".
                    if (kLineString.Contains("[header]"))
                    {
                        CatEnum = CreditsData.Category.Header1;
                        kDataText = kLineString.Substring(8, Extensions.get_length(kLineString) - 8);
                    }
                    else if (kLineString.Contains("[header2]"))
                    {
                        CatEnum = CreditsData.Category.Header2;
                        kDataText = kLineString.Substring(9, Extensions.get_length(kLineString) - 9);
                    }
                    else if (kLineString.Contains("[Title]"))
                    {
                        CatEnum = CreditsData.Category.Title;
                        kDataText = kLineString.Substring(7, Extensions.get_length(kLineString) - 7);
                    }
                    else
                    {
                        // An unrecognised bracket tag is logged and kept as a Name entry, with the
                        // whole line, tag included, as its text.
                        Debug.LogError(RuntimeServices.op_Addition("Unknown credits category: ", kLineString));
                        CatEnum = CreditsData.Category.Name;
                        kDataText = kLineString;
                    }
                }
                else
                {
                    CatEnum = CreditsData.Category.Name;
                    kDataText = kLineString;
                }

                m_data.Add(new CreditsData(CatEnum, kDataText));
            }
        }

        StartCoroutine(ComposeList());
    }

    /// <summary>
    /// Places one entry per frame, yielding after each, so a long list is built over several frames
    /// rather than in one.
    /// </summary>
    public override IEnumerator ComposeList()
    {
        float fYSpacer = 0;
        for (int i = 0; i < Enumerable.Count(m_data); i++)
        {
            CreditsData kData = (CreditsData) m_data[i];
            Transform kPrefab = kHeader1;
            {
                // Header1 and Header2 use their own prefabs, while Name and Title share kText.
                // Spacing gets no prefab, so it creates no object and leaves fYSpacer unchanged.
                CreditsData.Category CatEnum = kData.m_category;
                if (CatEnum == CreditsData.Category.Header1)
                    kPrefab = kHeader1;
                else if (CatEnum == CreditsData.Category.Header2)
                    kPrefab = kHeader2;
                else if (CatEnum == CreditsData.Category.Name)
                    kPrefab = kText;
                else if (CatEnum == CreditsData.Category.Title) kPrefab = kText;
                else kPrefab = null;
            }
            if ((bool) kPrefab)
            {
                Transform kObj =
                    (Transform) Instantiate(kPrefab, new Vector3(0, 0, 0), Quaternion.identity);
                kObj.parent = kScrollList.transform;
                UILabel kLabel = (UILabel) kObj.GetComponent(typeof(UILabel));
                kLabel.text = kData.m_text;
                // Name lines are scaled to 0.8; every other category stays at full scale.
                if (kData.m_category == CreditsData.Category.Title) kObj.localScale = new Vector3(1, 1, 1);
                else if (kData.m_category == CreditsData.Category.Name) kObj.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                else kObj.localScale = new Vector3(1, 1, 1);
                kObj.localPosition = new Vector3(0, 0, 0);
                Vector3 kPosition = kObj.localPosition;
                kPosition.y = fYSpacer;
                kObj.localPosition = kPosition;
                // Each label sits at the running offset, which then moves down by the label's
                // height plus iSpacer. With a 30-unit label, the next one starts 50 units lower.
                fYSpacer -= kLabel.height + iSpacer;
            }

            yield return null;
        }

        // Runs only after every entry is placed, so the scroll view and panel measure the full
        // content.
        kScrollList.ResetPosition();
        kScrollPanel.Refresh();
    }

    public override void OnNavigation(InputNavigation navigation)
    {
        switch (navigation)
        {
            case InputNavigation.ENTER:
            {
                break;
            }

            case InputNavigation.CANCEL:
            {
                // Cancel hands control back to the options subnav; Enter does nothing here.
                MasterUIScene.inst.SubnavSelected(SceneName.OPTIONS);
                break;
            }
        }
    }
}
