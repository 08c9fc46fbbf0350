/*
 * Holds one trophy, challenge or objective: its definition from a key/value table, the best value
 * recorded, progress toward the threshold, and whether it is unlocked. Parse fills the fields and
 * then picks localization keys, falling back to keys built from the stat. CheckTrophy compares a
 * reported value with the threshold according to the type, "total" or "less", and Unlock marks the
 * trophy and sends analytics for its category. Reset clears progress but keeps an unlocked
 * non-repeatable trophy as it is.
 */
using System;
using System.Collections;
using CyvoRa;

[System.Serializable]
public class M3TrophyData : ITrophy
{
	public string sId;
	public int iIndex; // index in trophy list
	public TrophyCategory  iCategory;
	public string content;
	public int iPoints;
	public string sTitleText; // Title text
	public string sUnlockedText;
	public string sLockedText;
	public string sReward;
	
	public string sStat;
	public int iValue; // Trigger threshold
	/// <summary>
	/// Share of the threshold reached. For "total" it follows the best value; for "less" it jumps
	/// straight from 0 to 1 on a hit.
	/// </summary>
	public float fProgress;
	public string sType = "total";	// Type total or less
	public string sParentKey;
	public string sNextKey;
	public bool bHidden;
	public bool bSystem = false;
	public bool bLevelBased = false;
	public bool bRepeatable = false;
	public int iMinLevel = 0;
	public string m_sImageName;
	public string m_sAtlasName = "TrophyAtlas";
	
    /// <summary>
    /// For "total" trophies the highest value seen, starting at 0; for "less" the lowest, starting
    /// at int.MaxValue, as set by SetBestByType.
    /// </summary>
    public int iBestValue;
    public bool bUnlocked = false;
	
    public M3TrophyData (string key, bool bSystemTrophy, TrophyCategory category)
    {
        sId = key;
        iIndex = 0;
        iCategory = category;
        iPoints = 0;
        bSystem = bSystemTrophy;
        bLevelBased = false;
        bRepeatable = false;
        content = "CANADA";
        sStat = String.Empty;
        sType = "total";
        sParentKey = String.Empty;
        sNextKey = String.Empty;
        iBestValue = 0;
        iValue = 0;
        bUnlocked = false;
        fProgress = 0;
        iMinLevel = 0;
        sReward = String.Empty;
        bHidden = false;
        m_sImageName = String.Empty;
        m_sAtlasName = "TrophyAtlas";
        
        // Provisional text keys built from the id. Parse recomputes them and falls back to
        // stat-based keys when these are missing.
        sLockedText = sId;
        sUnlockedText = sId + "Completed";
        sTitleText = sId + "Title";
        
    }
    
    /// <summary>
    /// Repeatable trophies are fully re-armed, including the unlocked flag. A non-repeatable trophy
    /// loses its progress only while it is still locked, so an unlock is kept.
    /// </summary>
    public virtual void Reset()
    {
        if (bRepeatable)
        {
            SetBestByType();
            fProgress = 0;
            bUnlocked = false;
        }
        else if (!bUnlocked)
        {
            SetBestByType();
            fProgress = 0;
        }
    }
    public virtual int GetIndex() 
    {
        return iIndex;
    }
    public virtual string GetId() 
    {
        return sId;
    }
    public virtual int GetCategory() 
    {
        return (int)iCategory;
    }
    public virtual string GetText() 
    {
        return !bUnlocked ? sLockedText : sUnlockedText;
    }
    /// <summary>
    /// The "required" variable lets the localized text show the threshold.
    /// </summary>
    public virtual string GetTranslatedText() 
    {
        Hashtable vars = new Hashtable();
        vars.Add("required", GetRequired());
        string sLabel = GetText();
        return Mgr<LocalizationMgr>.inst.StringLookup(sLabel, vars);
    }
    public virtual string GetStat() 
    {
        return sStat;
    }
    public virtual string GetReward() 
    {
        return sReward;
    }
    public virtual int GetPoints() 
    {
        return iPoints;
    }
    public virtual int GetRecorded() 
    {
        return iBestValue;
    }
    public virtual int GetRequired() 
    {
        return iValue;
    }
    public virtual string GetTitleText() 
    {
        return sTitleText;
    }
    public virtual string GetUnlockedText() 
    {
        return sUnlockedText;
    }
    public virtual string GetLockedText() 
    {
        return sLockedText;
    }
    public virtual string GetParentKey() 
    {
        return sParentKey;
    }

    public virtual string GetImageName()
    {
        return m_sImageName;
    }
    
    public virtual string GetAtlasName()
    {
        return m_sAtlasName;
    }

    public virtual void Parse( Hashtable data )
    {
        object key;
        string sValue;
        string sLabel;

        IEnumerator enumerator = data.Keys.GetEnumerator();
        while(enumerator.MoveNext())
        {
            key = enumerator.Current;
            sLabel = key.ToString();
            sValue = data[key].ToString();
            switch(sLabel)
            {
                case "index":
                    iIndex = OlMathUtils.TryParse(sValue, iIndex);
                    break;
                case "points":
                    iPoints = OlMathUtils.TryParse(sValue, iPoints);
                    break;
                case "update":
                    content = sValue;
                    break;
                case "stat":
                    sStat = sValue;
                    // A level_win_in stat forces the "less" type and resets the best value to
                    // int.MaxValue. A "type" key in the same table may apply before or after this,
                    // since Hashtable key order isn't fixed, so whichever is read last wins.
                    if (sStat == "level_win_in")
                    {
                        sType = "less";
                        SetBestByType();
                    }
                    break;
                case "value":
                    iValue = OlMathUtils.TryParse(sValue, iValue);
                    break;
                case "hidden":
                    bHidden = OlMathUtils.TryParse(sValue, bHidden);
                    break;
                case "minLevel":
                    iMinLevel = OlMathUtils.TryParse(sValue, iMinLevel);
                    break;
                case "level":
                    bLevelBased = OlMathUtils.TryParse(sValue, bLevelBased);
                    break;
                case "repeat":
                    bRepeatable = OlMathUtils.TryParse(sValue, bRepeatable);
                    break;
                case "type":
                    sType = sValue;
                    SetBestByType();
                    break;
                case "parent":
                    sParentKey = sValue;
                    break;
                case "next":
                    sNextKey = sValue;
                    break;
                case "reward":
                    sReward = sValue;
                    break;
                case "image":
                    m_sImageName = sValue;
                    break;
                case "atlas":
                    m_sAtlasName = sValue;
                    break;
                default:
                    break;
            }
        }
        
        // Text keys are chosen only after all keys are read, because the fallback depends on
        // sStat. With id "t1" and stat "kill", a missing "t1" key falls back to "OBJ_kill".
        sLockedText = sId;
        if (!Mgr<LocalizationMgr>.inst.HasKey(sLockedText))
            sLockedText = "OBJ_" + sStat;
        sUnlockedText = sId + "Completed";
        if (!Mgr<LocalizationMgr>.inst.HasKey(sUnlockedText))
            sUnlockedText = "OBJ_" + sStat + "Completed";
        sTitleText = sId + "Title";
        if (!Mgr<LocalizationMgr>.inst.HasKey(sTitleText))
            sTitleText = "OBJ_" + sStat + "Title";

    }
    
    public virtual int GetMinLevel()
    {
        return iMinLevel;
    }
    
    public virtual bool IsSystemTrophy()
    {
        return bSystem;
    }
    
    public virtual bool IsLevelBased()
    {
        return bLevelBased;
    }
    
    public virtual bool IsUnlocked()
    {
        // Weekly trophies take their state live from the player's weekly wins instead of the
        // stored flag, so Unlock doesn't change what this returns for them.
        if (sStat == "weekly_current")
            return M3Model.instance.m_kPlayer.m_weeklyWins >= GetRequired();
        
        return bUnlocked;
    }
    
    public virtual void Unlock()
    {
        // Only achievements are recorded on the player. Challenges and objectives just send
        // analytics under their own prefix, and any other category only sets the flag.
        bUnlocked = true;
        switch(iCategory)
        {
        case TrophyCategory.ACHIEVEMENT:
            M3Model.instance.m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Trophy:"+sId);
            M3Model.instance.m_kPlayer.UnlockTrophy(this);
            break;
        case TrophyCategory.DAILY_CHALLENGE:
            M3Model.instance.m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Challenge:"+sId);
            break;
        case TrophyCategory.LEVEL_OBJECTIVE:
            M3Model.instance.m_analytics.SubmitAnalytics(M3Analytics.GA_DESIGN, "Objective:"+sId);
            break;
        }
    }
    
    virtual public float GetProgress()
    {
        return fProgress;
    }
    
    /// <summary>
    /// The stat argument isn't read; the caller decides which trophy a value belongs to. Example
    /// for "total" with iValue 10: value 4 sets best 4 and progress 0.4 and returns false; value 12
    /// then sets progress 1, clamps best to 10 and returns true.
    /// </summary>
    virtual public bool CheckTrophy(string stat, int value)
    {
        switch(sType)
        {
            case "total":
                if (value > iBestValue)
                {
                    iBestValue = value;
                    fProgress = 1f * iBestValue / iValue;
                }               
                if (value >= iValue)
                {
                    fProgress = 1;
                    iBestValue = iValue;
                    return true;
                }
                break;
            case "less":
                // For "less", the best value tracks the minimum seen and progress stays 0 until a
                // value at or below the threshold arrives. Any other sType never returns true.
                if (value < iBestValue)
                    iBestValue = value;
                if (value <= iValue)
                {
                    fProgress = 1;
                    return true;
                }
                break;
        }
        return false;
    }
    
    virtual protected void SetBestByType()
    {
        // Types other than "total" and "less" leave the best value unchanged.
        switch(sType)
        {
            case "total":
                iBestValue = 0;
                break;
            case "less":
                iBestValue = int.MaxValue;
                break;
        }
    }

    virtual public string ProgressText()
    {
        string sValue = String.Empty;
        // Each stat kind formats its own progress string, which is then wrapped in the
        // "pauseMenuProgress" text.
        if (sStat == "level_complete")
        {
            if (bUnlocked)
                sValue = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuProgressComplete");
            else
                sValue = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuProgressNotComplete");
        }
        else if (sStat == "level_win_in")
        {
            // Rounds count from at least 1. Once they exceed the threshold the objective shows as
            // failed, e.g. threshold 5 at round 6.
            int iRounds = Math.Max(1, M3Model.instance.GetLevelRounds());
            if (iRounds > GetRequired())
                sValue = Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuProgressFailed" );
            else
                sValue = iRounds + "/" + GetRequired();
        }
        else if (sStat == "weekly_current")
        {
            sValue = M3Model.instance.m_kPlayer.m_weeklyWins + "/" + GetRequired();
        }
        else
        {
            sValue = GetRecorded() + "/" + GetRequired();
        }
        
        return Mgr<LocalizationMgr>.inst.StringLookup("pauseMenuProgress", new Hashtable{{"progress", sValue}});
        
    }
    
}
