/*
 * Wraps a friend record that can be linked to a general social user and to a PSN social user,
 * answering the ISocialUser members from the PSN user first, then the general one, then its own
 * stored fields. It also keeps a per-friend score table keyed by joined strings, written by
 * AddHighScore and IncrementDiamonds and read by GetHighScore.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using CyvoRa;

[Serializable]
public class M3Friend : ISocialUser
{
    public ISocialUser user;
    public String 		sId;
    public String 		sName;
    public String       fbId;
    public String       psn;
    public ISocialUser  psnUser;
    public bool         bFB;
    public bool         bPSN;

    public int 			iLevel;
    public String       damageHex;
    public Dictionary<String, int> highscores;

    public M3Friend( String _id )
    {
        sId = _id;
        // Until a social user is attached, the display name falls back to the id.
        sName = _id;
        highscores = new Dictionary<String, int>();
        iLevel = 0;
        damageHex = String.Empty;
        fbId = String.Empty;
        user = null;
        bFB = false;
        psn = String.Empty;
        psnUser = null;
        bPSN = false;
    }

    public virtual  void    SetPSNUser( ISocialUser _user )     { psnUser   = _user; }
    public virtual  void    SetSocialUser( ISocialUser _user ){ user    = _user; }
    public override String  id              { get { return sId;                  } }
    
   public override String  name            
    { 
        get 
        { 
            // Precedence is PSN user, then general social user, then the stored sName.
            if (psnUser == null)
                return (user == null) ? sName : user.name;
            else
                return psnUser.name; 
        } 
    }

    /// <summary>
    /// Only a PSN user supplies npid; with just a general social user set this is still null.
    /// </summary>
    public override byte[]  npid { get { return (psnUser == null) ? null : psnUser.npid; } }

    public override String  image
    {
        get
        {
            if (psnUser == null)
                return (user == null) ? string.Empty : user.image;
            else
                return psnUser.image;
        }
    }
    public override ISocialPlatform platform
    {
        get
        {
            if (psnUser == null)
                return (user == null) ? null : user.platform;
            else return psnUser.platform;
        }
        
        }

    

    public virtual int GetHighScore( String category, String filter )
    {
        int iScore = 0;
        // The key is category and filter joined with no separator; a missing key leaves iScore at
        // 0, so unknown scores read as zero.
        highscores.TryGetValue(category + filter, out iScore);
        return iScore;
    }
    public virtual void AddHighScore(String sKey, string score)
    {   
        // A "None" value leaves any existing score untouched.
        if(score != "None")
            highscores[sKey] = OlMathUtils.TryParse(score, 0);
    }

    public virtual void IncrementDiamonds( int count )
    {
        int iScore;
        String        sKey = "hsDiamonds";
        // Adds count to three running totals, hsDiamondsW0, hsDiamondsM0 and hsDiamondsAll; a
        // missing key starts from 0, so count 5 on an empty table gives 5 in all three.
        highscores.TryGetValue( String.Format( "{0}W0", sKey ), out iScore );
        highscores[ String.Format( "{0}W0", sKey ) ] = iScore + count;
        highscores.TryGetValue( String.Format( "{0}M0", sKey), out iScore );
        highscores[ String.Format( "{0}M0", sKey ) ] = iScore + count;
        highscores.TryGetValue( String.Format( "{0}All", sKey), out iScore );
        highscores[ String.Format( "{0}All", sKey ) ] = iScore + count;
    }
}
