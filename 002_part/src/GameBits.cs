/*
 * Stores a fixed number of flags in a BitArray and converts them to and from a hex string with two
 * digits per byte. Every change sets a dirty flag, and while that flag is set ToHex rebuilds its
 * cached string.
 */
using System;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class GameBits
{
    // members

	protected bool m_bDirty;
    protected string m_hex;
    protected BitArray m_bits;
    protected int m_max;

    // constructors

    public GameBits(int max)
    {
		m_max = max;
        m_bits = new BitArray(max);
        m_bDirty = true;
    }

	// methods

	public virtual void SetDirty()
	{
		m_bDirty = true;
	}

	public virtual bool IsDirty()
	{
		return m_bDirty;
	}

	public virtual string ToHex()
	{
		if (m_bDirty)
		{
			m_hex = String.Empty;
			// One byte per 8 bits, so a max of 16 gives 2 bytes and 4 hex digits.
			byte[] bytes = new byte[m_max / 8];
			m_bits.CopyTo(bytes, 0);
			for (int i = 0; (i < (bytes).Length); i++)
			{
				m_hex += bytes[i].ToString("X2");
			}
		}
		return m_hex;
	}

	/// <summary>
	/// Reads two hex digits per byte and pads a lone last digit with '0', so "A" becomes 0xA0.
	/// Bytes past the end of the input stay zero, and digits beyond max/8 bytes are ignored. The
	/// result is ORed in, so bits already set are never cleared.
	/// </summary>
	public virtual void MergeFromHex(string input)
	{
		byte[] bytes = new byte[m_max / 8];
		for (int i = 0; (i < (bytes).Length); i++)
		{
			int start = i * 2;
			string hex = null;
			if (input.Length >= start + 2)
			{
				hex = input.Substring(start, 2);
			}
			else if (input.Length > start)
			{
				hex = input.Substring(start);
				hex = hex.PadRight(2, '0');
			}
			else
			{
				break;
			}
			bytes[i] = Convert.ToByte(hex, 16);
		}
		BitArray createBitArray1 = new BitArray(bytes);
		m_bits.Or(createBitArray1);
		m_bDirty = true;
	}

    public virtual void FromHex(string input)
    {
		// The bits are reset first, so unlike MergeFromHex this replaces the whole state.
		m_hex = input;
		m_bits = new BitArray(m_max);
		MergeFromHex(input);
	}

    public virtual bool Get(int bit)
    {
        return m_bits.Get(bit);
    }

    public virtual void Set(int bit, bool value)
    {
        m_bits.Set(bit, value);
		m_bDirty = true;
    }

	public virtual void Clear()
	{
		m_bits.SetAll(false);
		m_bDirty = true;
	}

	public virtual int GetNumberSet()
	{
		// Copies the bits into 32-bit words, masks off the unused high bits of the last word, then
		// counts each word with a parallel bit count. With 40 bits there are 2 words, and the last
		// keeps its low 8 bits.
		int[] bytes = new int[(m_bits.Count >> 5) + 1];
		m_bits.CopyTo(bytes, 0);
		int count = 0;
		bytes[(bytes).Length - 1] &= ~(-1 << m_bits.Count % 32);
		for (int i = 0; (i < (bytes).Length); i++)
		{
			int c = bytes[i];
			c = c - ((c >> 1) & 1431655765);
			c = (c & 858993459) + ((c >> 2) & 858993459);
			c = (c + (c >> 4)) & 252645135;
			c = (c * 16843009) >> 24;
			count += c;
		}
		return (count);
	}

	public virtual void Dump()
	{
		for (int i = 0; (i < m_bits.Length); i += 1)
		{
			Debug.Log(i + " bit=" + m_bits.Get(i));
		}
	}
}
