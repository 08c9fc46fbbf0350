/*
 * Tests EventAgent, which keeps handlers under integer keys and runs them in ascending key order
 * from Dispatch, passing each the same EventData with its target set to the agent's owner.
 * Dispatch returns false when a handler sets stop, and adding or removing handlers during a
 * dispatch is allowed.
 */
using System.Collections;
using System.Collections.Generic;
using DordaZo;
using Xunit;

public class EventAgentTests
{
    [Fact]
    public void DispatchRunsPrioritiesInAscendingOrderWithTheEventDataAndTarget()
    {
        var owner = new object();
        var agent = new EventAgent(owner);
        var log = new List<string>();
        EventData seen = null;
        agent[10] += new DordaZo.EventDelegate(e => log.Add("10"));
        // A plain += on the agent lands between -5 and 10 in the checked order, as key 0 would.
        agent += new DordaZo.EventDelegate(e => { log.Add("0"); seen = e; });
        agent[-5] += new DordaZo.EventDelegate(e => log.Add("-5"));

        var data = new EventData(new Hashtable { { "gold", 5 } });
        Assert.True(agent.Dispatch(data));

        Assert.Equal(new[] { "-5", "0", "10" }, log);
        Assert.Same(owner, seen.target);
        Assert.Equal(5, seen.data["gold"]);
    }

    [Fact]
    public void AStopSkipsLaterPrioritiesAndIsReported()
    {
        var agent = new EventAgent(this);
        var log = new List<string>();
        // Setting stop at -1 keeps the handler at 1 from running, so each of the two dispatches
        // logs only "first".
        agent[-1] += new DordaZo.EventDelegate(e => { log.Add("first"); e.stop = true; });
        agent[1] += new DordaZo.EventDelegate(e => log.Add("later"));

        Assert.False(agent.Dispatch(new EventData()));
        // The no-argument Dispatch also stops early and reports false.
        Assert.False(agent.Dispatch());
        Assert.Equal(new[] { "first", "first" }, log);
    }

    [Fact]
    public void TheSharedEventOfAPlainDispatchKeepsItsStopFlagAcrossANestedDispatch()
    {
        var outer = new EventAgent(this);
        var inner = new EventAgent(this);
        inner += new DordaZo.EventDelegate(e => e.stop = true);
        bool innerResult = true;
        var log = new List<string>();
        // Although inner's handler stops inner's dispatch, outer still reaches its key 1 and
        // returns true.
        outer += new DordaZo.EventDelegate(e => { innerResult = inner.Dispatch(); log.Add("outer0"); });
        outer[1] += new DordaZo.EventDelegate(e => log.Add("outer1"));

        Assert.True(outer.Dispatch());
        Assert.False(innerResult);
        Assert.Equal(new[] { "outer0", "outer1" }, log);
    }

    [Fact]
    public void AHandlerRemovedDuringDispatchStillRunsThisTimeButNotTheNext()
    {
        var agent = new EventAgent(this);
        int second = 0;
        DordaZo.EventDelegate secondHandler = e => second++;
        DordaZo.EventDelegate first = null;
        // The second handler still runs on the first dispatch after being removed, so the count
        // ends at 1, not 2.
        first = e => { agent -= first; agent -= secondHandler; };
        agent += first;
        agent += secondHandler;

        agent.Dispatch();
        agent.Dispatch();

        Assert.Equal(1, second);
    }

    [Fact]
    public void AHandlerThatRemovesItselfUnderItsKeyLetsTheDispatchGoOnToTheNextKey()
    {
        var agent = new EventAgent(this);
        bool later = false;
        DordaZo.EventDelegate self = null;
        // Removing itself under 500 mid-dispatch must not end the walk, so key 600 still runs.
        self = e => agent[500] -= self;
        agent[500] += self;
        agent[600] += new DordaZo.EventDelegate(e => later = true);

        Assert.True(agent.Dispatch(new EventData()));
        Assert.True(later);
    }
}
