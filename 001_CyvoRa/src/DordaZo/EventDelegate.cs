namespace DordaZo
{
/// <summary>
/// Handler of an EventAgent channel; it receives the dispatched event.
/// </summary>
public delegate void EventDelegate(EventData kEvent);
}
