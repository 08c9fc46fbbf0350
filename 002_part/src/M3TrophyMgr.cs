using System;

/// <summary>
/// Holds no state or behaviour yet.
/// </summary>
[System.Serializable]
public class M3TrophyMgr 
{
    
    public M3TrophyMgr()
    {
    }
}
