/*
 * Applies one powerup's effect for a set time. The constructor reads the powerup's specialArgs as
 * comma-separated "key:value" pairs. From these it sets the damage, knockback, stun, cake, wood
 * and stone multipliers and an optional strike powerup. Unrecognised keys are ignored. UpdateBuff
 * counts the duration down, and WeaponStrike adds the strike powerup as a damage over time to a
 * hit mob.
 */
using CyvoRa;
[System.Serializable]
public class M3Buff 
{	
	[System.NonSerialized]
	public static int DURATION_LEVEL = -1000;
	public M3PowerupData m_kPowerup;
	public M3ConsumableData m_kItem;

	public int m_duration;
	public float m_damageMultiplier;
	public float m_knockbackMultiplier;
	public float m_stun;
	public float m_cakeMultiplier;
	public float m_woodMultiplier;
	public float m_stoneMultiplier;
	public M3PowerupData m_kStrike;
	
	public M3Buff( M3PowerupData powerup, M3ConsumableData kItem )
	{
		m_kPowerup = powerup;
		m_kItem = kItem;
		m_damageMultiplier = 1.0f;
		m_knockbackMultiplier = 1.0f;
		m_stun = 0;
		m_kStrike = null;
		m_cakeMultiplier = 1.0f;
		m_woodMultiplier = 1.0f;
		m_stoneMultiplier = 1.0f;
		// The powerup's duration is truncated to an int.
		m_duration = (int)m_kPowerup.duration;
				
		string[] strArray = powerup.specialArgs.Split(',');
		int i = 0;
		int count = strArray.Length;
		for (i = 0; i < count; i++)
		{
			string[] entry = strArray[i].Split(':');
			string str = entry[0];
			// For example, "damage:2,knockback:0.5" sets the damage multiplier to 2 and knockback
			// to 0.5, and the others stay at 1.
			if (str == "damage")
			{
				m_damageMultiplier = OlMathUtils.TryParse(entry[1], m_damageMultiplier);
			}
			else if (str == "knockback")
			{
				m_knockbackMultiplier = OlMathUtils.TryParse(entry[1], m_knockbackMultiplier);
			}
			else if (str == "stun")
			{
				m_stun = OlMathUtils.TryParse(entry[1], m_stun, 100f);
			}
			else if (str == "cake")
			{
				m_cakeMultiplier = OlMathUtils.TryParse(entry[1], m_cakeMultiplier);
			}
			else if (str == "wood")
			{
				m_woodMultiplier = OlMathUtils.TryParse(entry[1], m_woodMultiplier);
			}
			else if (str == "stone")
			{
				m_stoneMultiplier = OlMathUtils.TryParse(entry[1], m_stoneMultiplier);
			}
			else if (str == "strike")
			{
				m_kStrike = M3Model.instance.GetPowerup(entry[1]);
			}
		}
	}

	/// <summary>
	/// Returns true when the buff has ended. A level buff never ends here: it lasts the level.
	/// </summary>
	public virtual bool UpdateBuff(int delta)
	{								
		if (m_duration == DURATION_LEVEL) return false;
		// A 500 duration with a delta of 200 goes 300, 100, -100, so the buff ends on the third
		// call.
		m_duration -= delta;
		return m_duration <= 0;								
	}
		
	public virtual void WeaponStrike(M3Mob kMob)
	{
		if (m_kStrike != null)
		{
			kMob.AddDOT(m_kStrike);
		}
	}
}
