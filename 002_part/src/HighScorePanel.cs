/*
 * Shows a ten-row high-score table of the player and their active Facebook and PSN friends,
 * rebuilt by UpdatePanel on the wood event, a Facebook authentication or a server friends event.
 * Friends are sorted by score, highest first, tied scores share a rank, and the player takes the
 * last row when not already among the top ten. Without authentication a sign-in reminder appears,
 * and the table falls back to the player alone.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using DordaZo;

[System.Serializable]
public class HighScorePanel : MonoBehaviour 
{
	[System.NonSerialized] public static int MAX_PLAYERS = 10;
	
    public string category;
    public string filter;
    
    public Transform kSignInReminder;
    public HighScorePlayer player1;
    public HighScorePlayer player2;
    public HighScorePlayer player3;
    public HighScorePlayer player4;
    public HighScorePlayer player5;
    public HighScorePlayer player6;
    public HighScorePlayer player7;
    public HighScorePlayer player8;
    public HighScorePlayer player9;
    public HighScorePlayer player10;
    
    protected HighScorePlayer[] m_aPlayers;
    protected bool m_dirty;
    
    // Register this class with the event system
	public virtual void Start()
	{
        // Start overwrites any category set in the inspector.
        category = "hsDiamonds";
        M3Model.instance.eventWood += OnWood;        
        
        if(Mgr<SocialMgr>.inst.facebook != null)
        {
            Mgr<SocialMgr>.inst.facebook.eventAuthenticated += OnFacebookEvent;
            // Called once directly so the table reflects the current login state from the start.
            OnFacebookEvent(null);
        }
        UpdatePanel();
        M3Server.inst.eventFriends += OnFacebookEvent;
	}
    
    public virtual void OnDestroy()
    {
        M3Model.instance.eventWood -= OnWood;
        if(Mgr<SocialMgr>.inst.facebook != null)
        {
            Mgr<SocialMgr>.inst.facebook.eventAuthenticated -= OnFacebookEvent;
        }
        M3Server.inst.eventFriends -= OnFacebookEvent;  
    }

	private void OnFacebookEvent( EventData @event )
	{
		UpdatePanel();
	}
    
    public virtual void OnWood(EventData kEvent)
    {
        UpdatePanel();
    }
	
    protected virtual void UpdatePanel()
    {  
		int i;
        m_aPlayers = new HighScorePlayer[]{ player1, player2, player3, player4, player5, 
                                            player6, player7, player8, player9, player10 };                                         
		
		List<M3Friend> friends = new List<M3Friend>();		
		
		kSignInReminder.gameObject.SetActive(false);		
		ISocialPlatform p = Mgr<SocialMgr>.inst.facebook;
        if( p == null || !p.authenticated ) 
		{
			kSignInReminder.gameObject.SetActive(true);
		}
		else if(M3Server.inst)
		{
			// Union drops entries that appear in both lists.
			friends = M3Server.inst.m_aFBActiveFriends.Union(M3Server.inst.m_aPSNActiveFriends).ToList<M3Friend>();
		}
		
		int rank = 1;
		int prevScore = 0;
		bool found = false;
        M3Friend you = null;
        if(M3Server.inst) you = M3Server.inst.m_kYou;
        // This fallback also covers the not-signed-in case, where friends stays empty.
        if(friends.Count == 0 && you != null )
        {
			// Without friends the list holds only the player
            friends = new List<M3Friend>();
            friends.Add(you);
        }
		
		// Sort by highscore
		friends.Sort( HSSort ); 
        
        for(i=0; i< MAX_PLAYERS; i++)
        {
            if(i<friends.Count)
            {
                M3Friend who = friends[i];
                bool bYou = false;
                // The player is recognised either by a non-empty Facebook id or by the server id.
                if(you.fbId != string.Empty && who.fbId == you.fbId )
                {
                    found = true;   // remember that the player is already listed
					bYou = true;
                }
                if(who.id == you.id )
                {
                    found = true;   // remember that the player is already listed
					bYou = true;
                }


				// We could add the player and not be among the first MAX_PLAYERS (because of some other friends besing super successful)
				if( !found && i == (MAX_PLAYERS - 1) )
				{				
					// The tenth row is handed to the player when no earlier row matched them.
					who = M3Server.inst.m_kYou;
					bYou = true;
				}
				int who_score = who.GetHighScore(category, filter);
				
				// The rank changes only when the score differs from the row above, so scores 900,
				// 900 and 700 give ranks 1, 1 and 3. For the player, a new rank is their position
				// in the full sorted list, so a player 25th overall shows 25.
				if (prevScore != who_score)
				{
					if(bYou ) rank = friends.IndexOf(who) + 1;
					else rank = i + 1;
					prevScore = who_score;
				}

	            m_aPlayers[i].Set( rank, who, who_score, bYou );
            }
            else
            {
                // Rows beyond the list are hidden.
                m_aPlayers[i].Empty();
            }
        }
    }
	
	protected virtual int HSSort( M3Friend a, M3Friend b )
    {
            int c = a.GetHighScore(category, filter);
            int d = b.GetHighScore(category, filter);
            // Returns -1 when a scores higher, 1 when lower and 0 when equal, which sorts highest
            // first; List.Sort is unstable, so equal scores may come in any order.
            return ( c >= d ) ? ( ( d >= c ) ? 0 : -1 ) : 1;
    }
}
