/*
 * Holds one game view size entry: type, width, height, label.
 */
using UnityEngine;

public class OlGameViewSize 
{
	public GameViewSizeType sizeType;
	public int width;
	public int height;
	public string baseText;
	
	// Constructor
	public OlGameViewSize() {}
}
