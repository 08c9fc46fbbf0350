using System;
using System.Globalization;
using UnityEngine;

namespace CyvoRa
{
	[System.Serializable]
	public class OlMathUtils
	{
		// Generate a random value between 0 and one less than the specified total.
		public static int RandomInt(int nTotal)		
		{
			// Unity's integer Range excludes the max, so results run from 0 to nTotal-1.
			return (UnityEngine.Random.Range(0, nTotal));
			
		}
		
		// Generate a random value between the specified minimum and maximum values, inclusive.
		public static int RandomRangeInt(int nMin, int nMax)		
		{
			// Max is exclusive for integers.
			return (UnityEngine.Random.Range(nMin, nMax + 1));
		}
	
		// Generate a randion number between 0 and the specified total.
		public static float RandomFloat(float nTotal)
		{
			// Random.value includes 1.0, so the result may equal nTotal.
			return (UnityEngine.Random.value * nTotal);
		}
		
		// Generate a random number between 0 and 1.0f.
		public static float RandomFloat()
		{
			return (UnityEngine.Random.value);
		}
		
		// Returns a random number between the specified minimum and maximum values, inclusive.
		public static float RandomRangeFloat(float nMin, float nMax)
		{
			// Unity's float Range includes both ends.
			return (UnityEngine.Random.Range(nMin, nMax));
		}
		
		// Wraps the value passed between zero and the max value.
		public static int WrapInt(int nValue, int nMax)
		{
			// The remainder keeps the sign of nValue, so -3 wrapped by 5 is -3 before the add and
			// 2 after. A zero nMax throws.
			nValue %= nMax;
			if (nValue < 0)
				nValue += nMax;
			
			return (nValue);
		}

		public static float WrapFloat(float nValue, float nMax)
		{
			// A zero nMax gives NaN. Example: -0.5 wrapped by 2 gives 1.5.
			nValue %= nMax;
			if (nValue < 0)
				nValue += nMax;
			
			return (nValue);
		}

		// Convert an integer to unsigned int.
		public static UInt32 ToUint(int nValue)
		{
			// In an unchecked context negative values wrap, e.g. -1 gives 4294967295.
			return ((UInt32)nValue);
		}
		
		// Convert a float to unsigned int.
		public static UInt32 ToUint(float nValue)
		{
			return ((UInt32)nValue);
		}
		
		// Convert an unsigned integer to int.
		public static int ToInt(UInt32 nValue)
		{
			// Values above int.MaxValue wrap to negative, e.g. 4294967295 gives -1.
			return ((int)nValue);					
		}
		
		// Convert a float to int.
		public static int ToInt(float nValue)
		{
			// Truncates toward zero, e.g. -2.7 gives -2.
			return ((int)nValue);					
		}
		
		// Convert an unsigned integer to float.
		public static float ToFloat(UInt32 nValue)
		{
			// A float holds 24 bits of precision, so 16777217 rounds to 16777216.
			return ((float)nValue);					
		}
		
		// Convert an integer to float.
		public static float ToFloat(int nValue)
		{
			return (nValue);					
		}
        
		// Try to parse the string as a floating number and return the value if valid, or return the backup 
		// if invalid.
		public static float TryParse(string sValue, float v)
		{
			float f = 0.0f;
			// Parsing uses the invariant culture's decimal separator. A null or invalid string
			// returns v unchanged.
			if (float.TryParse(sValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out f))
			{
				v = f;
			}

			return (v);
		}

		// Try to parse the string as a floating number and return the value if valid multiplied by the
		// given multiplier. Or return the backup if it is invalid.
		public static float TryParse(string sValue, float v, float multiplier)
		{
			float f = 0.0f;
			if (float.TryParse(sValue, out f))
			{
				v = f * multiplier;
			}

			return (v);
		}

		// Try to parse the string as a integer number and return the value if valid, or return the backup 
		// if invalid.
		public static int TryParse(string sValue, int v)
		{
			int f = 0;
			if (int.TryParse(sValue, out f))
			{
				v = f;
			}

			return (v);
		}
		
		// Try to parse the string as a floating number and return the value if valid multiplied by the
		// given multiplier. Or return the backup if it is invalid.
		public static int TryParse(string sValue, int v, float multiplier)
		{
			float f = 0;
			// Parsing as a float accepts fractions; the product is truncated, e.g. "2.5" times 3
			// gives 7.
			if (float.TryParse(sValue, out f))
			{
				v = (int)(f * multiplier);
			}

			return (v);
		}

		// Try to parse the string as a boolean and return the value if valid, or return the backup 
		// if invalid.
		public static bool TryParse(string sValue, bool v)
		{
			bool f = false;
			// Only "true" or "false" in any case parse; "1" and "0" return v.
			if (bool.TryParse(sValue, out f))
			{
				v = f;
			}

			return (v);
		}
	}
}
