/*
 * Static build identifiers. CODE packs major, minor and build into one number: 1, 13 and 457 give
 * 100000 + 13000 + 457 = 113457.
 */
using UnityEngine;

[System.Serializable]
public class Version
{
	[System.NonSerialized]
	public static string FULL = "v1.13.457 01-26-2015";
	[System.NonSerialized]
	public static string BUNDLE = "1.13.457";
	[System.NonSerialized]
	public static int MAJOR = 1;
	[System.NonSerialized]
	public static int MINOR = 13;
	[System.NonSerialized]
	public static int BUILD = 457;
	[System.NonSerialized]
	public static int CODE = 113457;
}
