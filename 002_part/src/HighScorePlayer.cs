/*
 * Fills one high-score row with rank, name and score, and loads the avatar asynchronously through
 * SocialMgr, cancelling any outstanding request when the row is destroyed.
 */
using UnityEngine;

[System.Serializable]
public class HighScorePlayer : MonoBehaviour 
{
	public UILabel txtRank;
	public UILabel txtName;
    public UILabel txtScore;		
    public UITexture texture;

    protected int m_requestId;
    
    public virtual void Start()
    {
        m_requestId = 0;
    }
    
    public virtual void OnDestroy()
    {
        // A non-zero id marks a request still pending; LoadImage resets it to 0.
        if (m_requestId > 0) Mgr<SocialMgr>.inst.CancelAvatarTexture (m_requestId);
    }
	
	public virtual void Empty()
	{
		gameObject.SetActive(false);
	}
    
    public virtual void SetLogin()
    {
        txtRank.text = string.Empty;
        txtScore.text = string.Empty;
        txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("HighScoreFacebook");
    }
    
    public virtual void Set ( int rank, ISocialUser who, int score, bool bYou )
    {
        txtRank.text = rank.ToString();
        if(bYou) txtName.text = Mgr<LocalizationMgr>.inst.StringLookup("HighScoreYou");
        else txtName.text = StringUtils2.DecodeHtmlChars(who.name);
        txtScore.text = score.ToString();

        m_requestId = Mgr<SocialMgr>.inst.GetAvatarTexture (who, LoadImage);

        gameObject.SetActive(true);
    }
    
    protected virtual void LoadImage( Texture2D cachedTexture )
    {
        // Unity's overloaded null test is true once the row is destroyed, so a late callback does
        // nothing.
        if (this != null)
        {
            texture.mainTexture = cachedTexture;
            m_requestId = 0;
        }
    }
}
