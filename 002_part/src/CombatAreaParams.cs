/// <summary>
/// Serializable holder for an area's width, height, tile and cell type names, repeat count and
/// interval.
/// </summary>
[System.Serializable]
public class CombatAreaParams
{
	public int w;
	public int h;
	public string tileType;
	public string cellType;
	public int repeat;
	public float interval;
	public CombatAreaParams(){}
}
