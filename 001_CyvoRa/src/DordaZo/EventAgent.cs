/*
 * Event dispatcher that groups handlers under integer keys. The groups are kept in a
 * SortedDictionary and run in ascending key order. Key 0 always exists and is where the + and -
 * operators add handlers. The indexer creates other groups on demand. Dispatch stops after a group
 * in which any handler set stop, and the groups with higher keys are skipped.
 */
using System.Collections.Generic;

namespace DordaZo
{
public class EventAgent
{
    #region Constructor
    protected object target;
    /// <summary>
    /// Sorted ascending, so negative keys run before the default group 0 and positive ones after
    /// it.
    /// </summary>
    protected SortedDictionary<int, EventElement> m_kEventElementDict = new SortedDictionary<int, EventElement>();

    public EventAgent(object kTarget)
    {
        target = kTarget;

        // The operators below read key 0 directly, so it must exist from the start.
        m_kEventElementDict.Add(0, new EventElement());
    }
    #endregion

    #region Properties
    public class EventElement
    {
        /// <summary>
        /// Event to be started. Please note, do not call directly, refer to the Dispatch method.
        /// </summary>
        protected event EventDelegate eventdelegate;

        #region Methods
        public void Dispatch(EventData kEvent)
        {
            if (eventdelegate != null)
            {
                // All handlers in one group run even if an earlier one sets stop; stop is only
                // checked between groups.
                eventdelegate(kEvent);
            }
        }
        #endregion

        #region Operators
        static public EventElement operator +(EventElement kElement, EventDelegate kDelegate)
        {
            // Changes the element in place and returns it, so agent[k] += d stores the same
            // instance back through the indexer setter.
            kElement.eventdelegate += kDelegate;
            return kElement;
        }

        static public EventElement operator -(EventElement kElement, EventDelegate kDelegate)
        {
            kElement.eventdelegate -= kDelegate;
            return kElement;
        }
        #endregion
    }
    #endregion

    #region Methods
    /// <summary>
    /// A single static object shared by every agent's parameterless Dispatch.
    /// </summary>
    static protected EventData generic = new EventData();

    /// <summary>
    /// Any handler can set stop, which skips the remaining keys; returns true when nothing stopped
    /// it. The keys are walked from a copy, so a handler may edit the agent.
    /// </summary>
    public bool Dispatch(EventData kEvent)
    {
        kEvent.stop = false;
        // Handlers see this agent's owner as the event target.
        kEvent.target = target;

    	foreach(KeyValuePair<int, EventElement> kvp in new List<KeyValuePair<int, EventElement>>(m_kEventElementDict))
		{
			kvp.Value.Dispatch(kEvent);

            if(kEvent.stop)
            {
                break;
            }
        }

        return !kEvent.stop;
    }

    public bool Dispatch()
    {
        // Restores the old stop value afterwards, so a parameterless dispatch that is still
        // running further up the stack sees its own flag again.
        bool oldStop = generic.stop;
        generic.stop = false;
        generic.target = null;

        foreach(KeyValuePair<int, EventElement> kvp in new List<KeyValuePair<int, EventElement>>(m_kEventElementDict))
		{
			kvp.Value.Dispatch(generic);

            if(generic.stop)
            {
                break;
            }
        }

        bool dispatched = generic.stop;
        generic.stop = oldStop;
        return !dispatched;
    }

    public EventElement this[int nIndex]
    {
        get 
        { 
            // Reading a missing key adds an empty group, so agent[5] += d works without setup.
            if(!m_kEventElementDict.ContainsKey(nIndex))
            {
                m_kEventElementDict.Add(nIndex, new EventElement());
            }
            return m_kEventElementDict[nIndex];
        }

        // Assigning replaces the whole group, and its handlers go with it.
        set { m_kEventElementDict[nIndex] = value; }
    }
    #endregion

    #region Operators
    static public EventAgent operator +(EventAgent kAgent, EventDelegate kDelegate)
    {
        // For example, agent += h adds h to group 0, while agent[-1] += h runs h before it.
        EventElement kElement = kAgent.m_kEventElementDict[0];
        kElement += kDelegate;

        return kAgent;
    }

    static public EventAgent operator -(EventAgent kAgent, EventDelegate kDelegate)
    {
        EventElement kElement = kAgent.m_kEventElementDict[0];
        kElement -= kDelegate;

        return kAgent;
    }
    #endregion
}
}
