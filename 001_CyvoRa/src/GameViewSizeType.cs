/// <summary>
/// How an OlGameViewSize reads its width and height.
/// </summary>
public enum GameViewSizeType
{
	AspectRatio,
	FixedResolution,
}
