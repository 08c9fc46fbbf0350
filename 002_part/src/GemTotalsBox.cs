/*
 * Plays the end-of-level diamond tally. ShowGemTotals resets the four rows to zero, reads the
 * collected, bonus, reward and cake amounts, and starts a timed chain of ShowNextGroup calls. Each
 * call reveals the next non-empty row with a punch-scale tween, a particle burst and a sound. The
 * total row comes last. After it, EndGems asks the end-of-level dialog to show its continue
 * button. The chain's only shared state is m_iGroupCounter and m_bSkip.
 */
using System;
using UnityEngine;

[Serializable]
public class GemTotalsBox : MonoBehaviour
{	
	public EndOfLevelDialog m_kEndOfLevel;
	
    public UILabel m_kCollectedText; //diamond count
    public Transform m_kCollectedGroup;
    public UILabel m_kCollectedHdr;
	public ParticleSystem m_kDiamondParticles1;	
	
    public UILabel m_kRewardText;
    public Transform m_kRewardGroup;
    public UILabel m_kRewardHdr;
	public ParticleSystem m_kDiamondParticles2;		

    public UILabel m_kCakeText;
    public Transform m_kCakeGroup;
    public UILabel m_kCakeHdr;
	public ParticleSystem m_kDiamondParticles3;
	
    public UILabel m_kTotalText;
    public Transform m_kTotalGroup;
    public UILabel m_kTotalHdr;
	public ParticleSystem m_kDiamondParticles4;
	
    /// <summary>
    /// Current step of the reveal chain. ShowGemTotals sets it to 1, and each ShowNextGroup
    /// increments it before switching. Steps 2 to 5 are the four rows, and step 6 ends the chain.
    /// </summary>
    protected int m_iGroupCounter;
    protected float m_fScale;
    protected float m_fTime;
    protected float m_fTimeBetweenEvents;

    protected int m_iCollected;
    protected int m_iBonus;
    protected int m_iReward;
    protected int m_iCake;
    protected int m_iTotal;
	
	/// <summary>
	/// While this is false the chain keeps running. Once it is true, the next ShowNextGroup does
	/// nothing, so the chain stops and EndGems is not reached.
	/// </summary>
	protected bool m_bSkip;
	
	public GemTotalsBox()
	{
		// Each row punches to 1.7 over 1 second, but the next row starts after 0.5 seconds, so the
		// animations overlap.
		m_fScale = 1.7f;
        m_fTime = 1;
        m_fTimeBetweenEvents = 0.5f;
	}
	
	public virtual void Start()
	{
		// All particle objects start inactive, so no row emits before it is revealed.
		StopParticles1();
		StopParticles2();
		StopParticles3();
		StopParticles4();
	}
	
	public virtual void OnSkip()
	{
	}
	
	public virtual void ShowGemTotals()
	{
		m_bSkip = false;
		// Rows that are skipped later keep showing this "0".
		m_kCollectedText.text = "0";
		m_kRewardText.text = "0";
		m_kCakeText.text = "0";
		m_kTotalText.text = "0";

        m_kCollectedHdr.text = Mgr<LocalizationMgr>.inst.StringLookup( "gemCounterGemsCollected" );
        m_kRewardHdr.text = Mgr<LocalizationMgr>.inst.StringLookup( "gemCounterRewardGems" ); 
        m_kCakeHdr.text = Mgr<LocalizationMgr>.inst.StringLookup( "gemCounterCakeGems" );
        m_kTotalHdr.text = Mgr<LocalizationMgr>.inst.StringLookup( "gemCounterTotalGems" );	
		
        m_iGroupCounter = 1;
        m_iTotal = 0;
		
		StopParticles1();
		StopParticles2();
		StopParticles3();
		StopParticles4();
		
        // The first reveal runs one second later. The amounts below are therefore already set when
        // it fires, even though they are read after this call.
        Invoke("ShowNextGroup",1);
        m_iCollected = M3Model.instance.GetLevelWood(false);
        m_iBonus = M3Model.instance.GetLevelBonusWood();
        m_iReward = m_kEndOfLevel.GetRewardDiamonds();
        m_iCake = M3Model.instance.GetWood4Cake();
        // For example, collected 12, bonus 3, reward 0 and cake 5 give the rows "12 + 3", "0" and
        // "5" and a total of 20.
        m_iTotal = m_iCollected + m_iReward + m_iCake + m_iBonus;
	}
	
    protected virtual void ShowNextGroup()
    {
        if( !m_bSkip )
        {
            m_iGroupCounter++;

            switch( m_iGroupCounter )
            {
                case 2:
                    // The bonus is shown only beside a positive collected count. With collected 0
                    // the bonus is not displayed in this row, but it is still part of the total.
                    if (m_iCollected > 0)
                    {
                        if (m_iBonus > 0)
                            m_kCollectedText.text = m_iCollected + " + " + m_iBonus;
                        else
                            m_kCollectedText.text = m_iCollected.ToString();
                        
                        iTween.PunchScale(m_kCollectedGroup.gameObject, iTween.Hash("x", m_fScale, "y", m_fScale, "time", m_fTime));                        
                        Invoke("ShowNextGroup", m_fTimeBetweenEvents );
                        m_kDiamondParticles1.gameObject.SetActive(true);
                        // The rate is held at 0 by StopParticles1, so this one burst of 35 is all
                        // the row emits.
                        m_kDiamondParticles1.Emit(35);
                        Mgr<SoundMgr>.inst.PlayFx("DiamondCollected");
                    }
                    else
                        ShowNextGroup();
                    break;
            
                case 3:
                    if( m_iReward > 0 )
                    {
                        m_kRewardText.text = m_iReward.ToString();
                        
                        iTween.PunchScale( m_kRewardGroup.gameObject, iTween.Hash("x", m_fScale, "y", m_fScale, "time", m_fTime));
                        Invoke("ShowNextGroup", m_fTimeBetweenEvents );
                        m_kDiamondParticles2.gameObject.SetActive(true);
                        m_kDiamondParticles2.Emit(35);
                        Mgr<SoundMgr>.inst.PlayFx("DiamondCollected");
                    }
                    else
                        ShowNextGroup();
                    break;
        
                case 4:
                    if( m_iCake > 0 )
                    {
                        m_kCakeText.text = m_iCake.ToString();
                        
                        iTween.PunchScale( m_kCakeGroup.gameObject, iTween.Hash("x", m_fScale, "y", m_fScale, "time", m_fTime));
                        Invoke("ShowNextGroup", m_fTimeBetweenEvents );
                        m_kDiamondParticles3.gameObject.SetActive(true);
                        m_kDiamondParticles3.Emit(35);
                        Mgr<SoundMgr>.inst.PlayFx("DiamondCollected");
                    }
                    else
                        ShowNextGroup();
                    break;
        
                case 5:
                    // The total row is always shown, even when it is 0.
                    m_kTotalText.text = m_iTotal.ToString();
                    
                    iTween.PunchScale( m_kTotalGroup.gameObject, iTween.Hash("x",m_fScale, "y", m_fScale, "time", m_fTime ) );
                    Invoke("ShowNextGroup", m_fTimeBetweenEvents );
                    m_kDiamondParticles4.gameObject.SetActive(true);
                    m_kDiamondParticles4.Emit(35);
                    Mgr<SoundMgr>.inst.PlayFx("DiamondCollected");
                    break;
            
                case 6:
                    // After the total row, this final step waits only 0.1 seconds.
                    Invoke("EndGems",0.1f);
                    break;
            }  
        }
    }
	
	protected virtual void StopParticles1()
	{
		// A zero emission rate leaves only the manual Emit bursts in ShowNextGroup.
		m_kDiamondParticles1.emissionRate = 0;
		m_kDiamondParticles1.gameObject.SetActive(false);
	}
	
	protected virtual void StopParticles2()
	{
		m_kDiamondParticles2.emissionRate = 0;
		m_kDiamondParticles2.gameObject.SetActive(false);
	}
	
	protected virtual void StopParticles3()
	{
		m_kDiamondParticles3.emissionRate = 0;
		m_kDiamondParticles3.gameObject.SetActive(false);
	}
	
	protected virtual void StopParticles4()
	{
		m_kDiamondParticles4.emissionRate = 0;
		m_kDiamondParticles4.gameObject.SetActive(false);		
	}
	
    protected virtual void EndGems()
    {
        // This is the chain's only exit, reached only through step 6.
        m_kEndOfLevel.ShowContinueButton();
    }
}
