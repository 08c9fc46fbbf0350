using System;
using UnityEngine;

[System.Serializable]
public class StringUtils2
{
	// Return a possessive version of the given name. The only excpeption to the name rule
	// is names which end in "s" where we dont' change since just simply adding an s would
	// result in "Dukess". This applies to many but not all names as "Pauls" would indeed
	// be the proper possesive for "Paul".
	public static string MakePossessive(string strName)
	{
		// An empty name throws an IndexOutOfRangeException, and only a lowercase final s is
		// matched.
		return (strName[strName.Length -1] == 's') ? strName + "'" : strName + "'s";
	}

	// Return the given number with commas inserted if the number is big enough
	public static string AddCommas(float nNumber, int nFormatPrecision)
	{
		// Separators follow the current culture; 1234567.891 with precision 2 gives 1,234,567.89
		// in US English.
		return (nNumber.ToString("N" + nFormatPrecision));
	}

	// Prepend zeros to a number (zero padding).
	public static string PrependZeros(int nNumber, int nWidth)
	{
		string sZeroPadding	= "";
		
		int nNumberDigits = 1;
		
		int nDigitNumber;
		
		for (nDigitNumber = nNumber; nDigitNumber >= 10; nDigitNumber /= 10)
		{
			nNumberDigits++;
		}
								  
		// Numbers already as wide as nWidth are not cut, e.g. 42 with width 5 gives 00042 and with
		// width 1 gives 42.
		for (nDigitNumber = nNumberDigits; nDigitNumber < nWidth; nDigitNumber++)
		{
			sZeroPadding += "0";
		}

		sZeroPadding += nNumber;

		return (sZeroPadding);
	}
	
	// Decode a string, converting all "&#x" hex sequences into UCS-4 encoded unicodes.
	public static string DecodeHtmlChars(string aText)
	{
		string[] aSeg = aText.Split(new string[] {"&#x"}, StringSplitOptions.None);
		
		// The first segment is the text before any marker, so decoding starts at index 1.
		for (int i = 1; i < aSeg.Length; i++)
		{
			int nPos = aSeg[i].IndexOf(';');
			if (nPos < 0)
				continue;
			string sHexcode = aSeg[i].Substring(0, nPos);
			try
			{
				// Invalid hex throws and is caught, leaving the segment unchanged. The char cast
				// keeps only the low 16 bits, and "&#x41;bc" becomes "Abc".
				int nCode = Convert.ToInt32(sHexcode, 16);
				aSeg[i] = (char)nCode + aSeg[i].Substring(nPos + 1);
			}
			catch{}
		}
		
		return string.Join("", aSeg);
	}
}
