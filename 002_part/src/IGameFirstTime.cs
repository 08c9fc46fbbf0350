/// <summary>
/// Getter contract for one entry: key, index, text, location, image and atlas names, flags, delay,
/// next entry and section.
/// </summary>
public interface IGameFirstTime
{
string GetKey();
int GetIndex();
bool IsPrimaryKey();
string GetText();
string GetLocation();
string GetEnd();
string GetImageName();
string GetAtlasName();
string GetFlags();
float GetDelay();
string GetNext();
int GetTutorialSection();
}
