/*
 * Static helpers that pick, shuffle, rotate, find and remove items in arrays and lists, changing
 * the passed array in place.
 */
using System;
using CyvoRa;

namespace CyvoRa {

[System.Serializable]
public class ArrayUtils {

	public ArrayUtils() {
	}

	public static string RandomItem(string[] kArray) {
		return kArray[OlMathUtils.RandomInt(kArray.Length)];
	}

	public static void Randomize(object[] kArray) {
		int count = kArray.Length;
		
		for(int i = 0; i < count; i++) {
			// Range's int upper bound is exclusive, so j covers every index including i itself.
			int j = UnityEngine.Random.Range(0, count);
			object kTemp = kArray[i];
			kArray[i] = kArray[j];
			kArray[j] = kTemp;
		}
	}

	/// <summary>
	/// Rotates left by one: [a,b,c] becomes [b,c,a]; needs at least one element since index 0 is
	/// read first.
	/// </summary>
	public static void CycleForward(object[] kArray) {
		int count = kArray.Length;
		
		object kTemp = kArray[0];
		
		for(int i = 1; i < count; i++) {
			kArray[i - 1] = kArray[i];
		}
		
		kArray[count - 1] = kTemp;
	}

	public static void CycleBackward(object[] kArray) {
		int count = kArray.Length;
		
		object kTemp = kArray[count - 1];
		
		for(int i = count - 1; i > 0; i--) {
			kArray[i] = kArray[i - 1];
		}
		
		kArray[0] = kTemp;
	}

	public static int IndexOf(System.Collections.IList kArray, object kItem) {
		return kArray.IndexOf(kItem);
	}

	public static void RemoveItem(System.Collections.IList kArray, object kItem) {
		kArray.Remove(kItem);
	}

}
}
