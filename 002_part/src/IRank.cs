/// <summary>
/// Minimal contract under which anything ranked exposes a string identifier.
/// </summary>
public interface IRank
{
string GetId();
}
