/// <summary>
/// Runs one quick-time event attached to a mob. Start copies the required count and duration into
/// live counters, and Process then counts the duration down by each delta, failing when it reaches
/// zero. Each tile passed to CheckMatch either counts toward success or fails the event. Fail
/// applies penalties and shifts the stored thresholds by the decay values, so the next Start uses
/// the changed numbers.
/// </summary>
[System.Serializable]
public class M3ActiveQuickTime 
{
	public int m_countdown;
	public int m_count;
	public int m_requiredCount;
	public int m_requiredHealth;
	public int m_requiredDuration;
	public M3QuickTimeData m_qte;
	public M3Mob m_mob;
	public int m_tile;	

	public M3ActiveQuickTime(M3Mob mob, M3QuickTimeData qte)
	{
		m_mob = mob;
		m_qte = qte;
		m_countdown = 0;
		m_count = 0;
		m_requiredHealth = qte.m_health;
		m_requiredCount = qte.m_count;
		m_requiredDuration = qte.m_duration;
	}

	public virtual string GetId()
	{
		return m_qte.sId;
	}


	public virtual void Process(int delta)
	{
		if (m_countdown>0)
		{
			m_countdown -= delta;
			
			if (m_countdown<=0)			
			{
				Fail();
			}
		}		
	}
	
	public virtual void CheckMatch(int tile)
	{		
		if (tile==m_tile) Matched();
		else
		{
			Fail();
		}
	}
	
	public virtual bool CheckHealth(int health)
	{
		// Because of the &&, the mob is asked to start the event only when health is at or below
		// the threshold.
		return ((health <= m_requiredHealth) && m_mob.StartQuickTimeEvent(m_qte, true));
	}
	
	public virtual void Start()
	{
		m_count = m_requiredCount;
		m_countdown = m_requiredDuration;
	}
	
	public virtual void UpdateTile(int type)
	{
		m_tile = type;
		M3Model.instance.eventQuickTime.Dispatch(new M3Events(GetId()));
	}

	public virtual void Matched()
	{	
		// The else pairs with the health check. Once the countdown has run out, a match does
		// nothing; while it runs, a mob at zero health just drops the event.
		if (m_countdown>0) 
		if (m_mob.m_health<=0)
			m_mob.RemoveQuickTimeEvent();
		else
		{
			m_count--;
				
			if (m_count<=0)
			{
				Success();
			}
			else M3Model.instance.StartQuickTimeEvent(m_mob, GetId(), false);
		}	
	}
	
	public virtual void Success()
	{
		if (m_qte.m_reward != string.Empty)
		{
			m_mob.eventReward.Dispatch(new M3Events(m_qte.m_reward));											
			M3Model.instance.GrantReward(m_qte.m_reward);
			M3Model.instance.m_kPlayer.ForceSave();
        }
		m_mob.Damage(null, HeroIndex.HERO_NONE, m_qte.m_damage, M3AttackType.ATTACK_QTE);		
		m_mob.RemoveQuickTimeEvent();
		M3Model.instance.FinishedQuickTimeEvent(m_mob, m_qte.sId);			    	    
	}
	
	public virtual void Fail()
	{
		int fDmgRate=0;
		M3Model.instance.StopQuickTimeEvent(m_mob, m_qte.sId, true);
		if (m_qte.m_penaltyHealth > 0) m_mob.Heal(m_qte.m_penaltyHealth);
		if (m_qte.m_penaltyDamage > 0) M3Model.instance.DamageHeroes(new bool[]{true,true,true,true}, m_qte.m_penaltyDamage, fDmgRate, m_mob);
			
		m_requiredHealth -= m_qte.m_decayHealth;
		m_requiredCount -= m_qte.m_decayCount;	
		m_requiredDuration += m_qte.m_decayDuration;
		// Zeroing the countdown stops Process and makes Matched ignore matches until Start runs
		// again.
		m_countdown = 0;
	}
	
}
