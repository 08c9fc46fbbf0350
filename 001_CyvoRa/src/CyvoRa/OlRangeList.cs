using UnityEngine;

namespace CyvoRa
{
	/// <summary>
	/// Weighted string list.
	/// Weighted choices are from 0 to 1. The higher the more likely to be picked.
	/// 
	/// SAMPLE:
	/// 	string 		ITEMS_DROPPED_LIST = "item3:1,item5:1,item8:0.25";
	///
	///		// Picking a random item from this list.
	/// 	WeightedStringList options = new WeightedStringList(ITEMS_DROPPED_LIST);
	/// 	string item = options.Pick();
	/// </summary>
	[System.Serializable]
	public class WeightedStringList
	{
		public string[]	m_data;
		public float[]	m_weights;
		public float	m_total;
		public int		m_count;
		
		public WeightedStringList(string input)
		{
			// Each entry is "name" or "name:weight"; a missing or unparsable weight counts as 1.
			m_data = input.Split(',');
			
			int i=0;
			m_count = m_data.Length;
			m_weights = new float[m_count];
			for(i=0; i<m_count; i++)
			{
				string[] pair = m_data[i].Split(':');
				float weight = 1.0f;
				if(pair.Length > 1)
				{
					weight = OlMathUtils.TryParse(pair[1], weight);
				}
		
				// The weight suffix is stripped, so m_data keeps only the names.
				m_data[i] = pair[0];
				m_weights[i] = weight;
				m_total += weight;
			}
		}

		/// <summary>
		/// Walks the running weight sum until it reaches the random choice; for "a:1,b:1,c:0.25"
		/// the total is 2.25 and a choice of 1.5 returns b.
		/// </summary>
		public string Pick()
		{
			float choice = UnityEngine.Random.Range(0, m_total);
			int i=0;

			float total = 0;
			for(i=0; i<m_count; i++)
			{
				total += m_weights[i];
				if(total >= choice)
				{
					return m_data[i];
				}
			}
			// Reached only if no running sum reaches the choice, for example when every weight is
			// zero or negative.
			return "none";
		}
	}

	/// <summary>
	/// Weighted integer list.
	/// SAMPLE:
	/// 	string levelList = "1,2,3,4,5";
	///		// Picking a random level from this list.
	/// 	WeightedIntList options = new WeightedIntList(levelList);
	/// 	options.Pick();
	/// </summary>
	[System.Serializable]
	public class WeightedIntList
	{
		public int[]	m_data;
		public float[]	m_weights;
		public float	m_total;
		public int		m_count;
		
		public WeightedIntList(string input)
		{
			// An empty input gives a count of zero with one-slot arrays, so Pick always returns
			// -1.
			if(input == string.Empty)
			{
				m_count = 0;
				m_data = new int[1];
				m_weights = new float[1];
				return;
			}
			string[] splits = input.Split (',');
			int i=0;
			m_count = splits.Length;
			m_data = new int[m_count];
			m_weights = new float[m_count];
			for(i=0; i<m_count; i++)
			{
				string[] pair = splits[i].Split(':');
				float weight = 1.0f;
				if(pair.Length > 1)
				{
					weight = OlMathUtils.TryParse(pair[1], weight);
				}
		
				// A value that does not parse as an int becomes 0.
				m_data[i] = OlMathUtils.TryParse(pair[0], 0);
				m_weights[i] = weight;
				m_total += weight;
			}
		}
		
		public int Pick()
		{
			return Chance(m_total);
		}
		
		/// <summary>
		/// A max below m_total favours early entries; a max above it can fall past every entry and
		/// return -1.
		/// </summary>
		public int Chance(float max)
		{
			float choice = UnityEngine.Random.Range(0, max);
			int i=0;

			float total = 0;
			for(i=0; i<m_count; i++)
			{
				total += m_weights[i];
				if(total >= choice)
				{
					return m_data[i];
				}
			}
			return -1;
		}
	}
}
