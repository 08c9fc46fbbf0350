/// <summary>
/// Store item view whose id, name, description and cost are untyped read-only properties.
/// </summary>
public interface IStoreItem
{
object id {get;}
    object name { get; }
    object description { get; }
    object cost { get; }
}
