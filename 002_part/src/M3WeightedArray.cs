/*
 * Parses comma-separated "value:weight" lists into parallel value and weight arrays, then picks
 * one value at random with probability proportional to its weight. An entry without ":weight" gets
 * weight 1, and m_total sums all weights to bound the draw. The int list parses values with 0 as
 * fallback and lets Chance use a custom bound.
 */
using UnityEngine;
using CyvoRa;

[System.Serializable]
public class WeightedStringList
{
	public string[]	m_data;
	public float[]	m_weights;
	public float    m_total;
	public int      m_count;

	public WeightedStringList(string input)
	{
		m_data  = input.Split(","[0]);
		m_count = m_data.Length;

		m_weights = new float[m_count];

		for (var loop = 0; loop < m_count; loop++)
		{
			var index   = m_data[loop].Split(":"[0]);
			var weight  = 1.0f;

			if (index.Length > 1)
				weight = OlMathUtils.TryParse(index[1], weight);

			m_data[loop]    = index[0];
			m_weights[loop] = weight;
			m_total        += weight;
		}
	}

	public virtual string Pick()
	{
		// For example, "a:1,b:3" gives a total of 4. A draw of 2.5 skips a (running sum 1 < 2.5)
		// and returns b (4 ≥ 2.5), so b wins about three draws in four.
		var rand = Random.Range(0.0f, m_total);
		var curr = 0.0f;

		for (var loop = 0; loop < m_count; loop++)
		{
			curr += m_weights[loop];

			if (curr < rand)
				continue;

			return m_data[loop];
		}

		return "none";
	}
}

[System.Serializable]
public class WeightedIntList
{
	public int[]	m_data;
	public float[]	m_weights;
	public float    m_total;
	public int      m_count;

	public WeightedIntList(string input)
	{
		// Empty input gives a count of 0 with one-slot arrays, so Chance finds no entry and
		// returns -1.
		if (input == string.Empty)
		{
			m_count   = 0;
			m_data    = new int[1];
			m_weights = new float[1];
		}
		else
		{
			var index   = input.Split(","[0]);
			var loop    = 0;

			m_count = index.Length;
			m_data  = new int[m_count];

			m_weights = new float[m_count];

			for (loop = 0; loop < m_count; loop++)
			{
				var group   = index[loop].Split(":"[0]);
				var weight  = 1.0f;

				if (group.Length > 1)
					weight = OlMathUtils.TryParse(group[1], weight);

				m_data[loop]    = OlMathUtils.TryParse(group[0], 0);
				m_weights[loop] = weight;
				m_total        += weight;
			}
		}
	}


	public virtual int Pick()
	{
		return  Chance(m_total);
	}

	public virtual int Chance(float max)
	{
		var rand = Random.Range(0.0f, max);
		var curr = 0.0f;

		for (var loop = 0; loop < m_count; loop++)
		{
			curr += m_weights[loop];

			if (curr < rand)
				continue;

			return m_data[loop];
		}

		// This is also reached when max exceeds the summed weights and the draw lands past them.
		return -1;
	}
}
