/*
 * Computes the standard CRC-32 checksum of a byte array using a 256-entry lookup table built once
 * when the class is first used.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Crc32Utils2 {

	public Crc32Utils2() {
	}

	protected static uint[] s_kCrcArray = BuildCrcArray();

	protected static uint[] BuildCrcArray() {
		uint[] kCrcArray = new uint[256];

		uint nColumn = 0xEDB88320;

		for(int i = 0; i < 256; i++) {
			uint n = (uint)i;
			for(int j = 0; j < 8; j++) {
				if ((n & 1) != 0) {
					n = nColumn ^ (n >> 1);
				}
				else {
					n = n >> 1;
				}
			}

			kCrcArray[i] = n;
		}

		return kCrcArray;
	}

	public static uint Calc(byte[] kByteArray) { 
		// Start from all ones and invert at the end, so an empty array returns 0.
		uint kCrc = 0xFFFFFFFF; 

		for (int i = 0; i < kByteArray.Length; i++) {
			kCrc = s_kCrcArray[(kCrc ^ kByteArray[i]) & 0xFF] ^ (kCrc >> 8);
		}

		return ~kCrc;
	}

}
