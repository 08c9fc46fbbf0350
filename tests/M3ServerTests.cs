/*
 * Runs M3Server's coroutines on the boot object and steps the game until they end, recording each
 * callback as one text entry in calls, each error event's data in errors and each canned-server
 * request in requests, so a test can check the exact sequence and count. Online tests first write
 * a config delta pointing at a loopback address, then boot, then log in; the address is laid over
 * the config at start, so that order is kept. Error-path tests run M3ServerProcessResults directly
 * through Process. Every server a helper starts is registered in servers and closed after the
 * world in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// M3Server, the game's client of its server, and M3ServerProcessResults, which reads each reply: offline
/// (the default), online against the loopback GameServer stand-in, the receipt check, and the error paths.
/// </summary>
public class M3ServerTests : GameTest, IDisposable
{
    /// <summary>
    /// One entry per callback, in callback order, so comparing the whole list shows both which
    /// callback came and that it came exactly once.
    /// </summary>
    readonly List<string> calls = new List<string>();
    /// <summary>
    /// The data of each error event, or null for a null event; tests read its "error" entry, the
    /// localization key of the failure.
    /// </summary>
    readonly List<Hashtable> errors = new List<Hashtable>();
    readonly List<IDisposable> servers = new List<IDisposable>();
    /// <summary>
    /// Concurrent because Loopback.Serve calls the answer function on a thread-pool task while the
    /// test thread reads the queue.
    /// </summary>
    readonly System.Collections.Concurrent.ConcurrentQueue<string> requests = new System.Collections.Concurrent.ConcurrentQueue<string>();
    /// <summary>
    /// The table handed to the latest ResultSuccess; the echo test reads the fields the server sent
    /// back from it.
    /// </summary>
    Hashtable lastResult;
    /// <summary>
    /// Game time of the latest failure, from which the retry test measures the delay before the
    /// next login.
    /// </summary>
    float failedAt;

    void Success() { calls.Add("success"); }
    void Failure(string error) { calls.Add("failure " + error); failedAt = Time.time; }
    /// <summary>
    /// Null and a table are recorded differently because offline EndLevel succeeds with a null
    /// result.
    /// </summary>
    void ResultSuccess(Hashtable result) { calls.Add(result == null ? "success null" : "success result"); lastResult = result; }

    // ---- helpers ----

    /// <summary>Game time of the frames that wait for real HTTP (GameTest.StepUntil): as long as each frame waits in real time.</summary>
    const float Frame = 0.005f;

    /// <summary>Starts the GameServer stand-in in-process on a free loopback port; it stops at the test's end.</summary>
    string StartGameServer()
    {
        int port = Loopback.FreePort();
        HttpListener listener = GameServer.Program.Start(port);
        // Stopper lets the HTTP listener sit in the same disposal list as the TCP and canned
        // servers.
        servers.Add(new Stopper(() => listener.Close()));
        return "http://127.0.0.1:" + port + "/";
    }

    /// <summary>A loopback server with fixed replies: the call name (last path segment) gives the status and body; each request is kept as "call?body".</summary>
    string StartCannedServer(Func<string, KeyValuePair<int, string>> reply)
    {
        string url;
        HttpListener listener = Loopback.Serve((call, request) =>
        {
            // Runs on the listener's task; the body is kept undecoded, so assertions match the
            // form text as it was sent, for example "playerid=" followed by the escaped id.
            requests.Enqueue(call + "?" + request);
            // The reply depends on the call name only, never on the body.
            return reply(call);
        }, out url);
        servers.Add(new Stopper(() => listener.Close()));
        return url;
    }

    /// <summary>A loopback port that takes connections and never answers.</summary>
    string StartSilentServer()
    {
        // Port 0 lets the system choose a free port; since nothing ever accepts or reads, a
        // connection is made but no HTTP reply ever comes.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        servers.Add(new Stopper(() => listener.Stop()));
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
    }

    static KeyValuePair<int, string> Reply(int status, string body) { return new KeyValuePair<int, string>(status, body); }

    /// <summary>
    /// Unix seconds as text, placed in "serverTime" so that M3Server's clock delta stays near zero.
    /// </summary>
    static string Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(); }

    /// <summary>
    /// Points the game at a server the way the server itself does: the config delta kept encrypted in archive
    /// slot 0 (the default archive platform stores it as the PlayerPrefs key "0.delta"), which
    /// M3Model.PostProcessConfig lays over the shipped config at the next start.
    /// </summary>
    static void PointGameAt(string url)
    {
        // The url is spliced into the JSON as it is; loopback addresses hold no quote or
        // backslash, so the text stays valid.
        Delta("\"data\":{\"serverUrl\":\"" + url + "\"}");
    }

    /// <summary>Boots and listens to the server's error event.</summary>
    void BootAndListen()
    {
        Boot();
        Assert.True(boot.ready);
        // Subscribed only after boot, so errors raised while booting are not recorded.
        M3Server.inst.eventError += new DordaZo.EventDelegate(e => errors.Add(e != null ? e.data : null));
    }

    /// <summary>Logs in as the main menu does, and waits (real time, bounded) until the login has ended.</summary>
    void LogIn()
    {
        bool done = false;
        // The count before the login, so an error recorded earlier does not end the wait at once.
        int errorCount = errors.Count;
        M3Server.inst.eventDone += new DordaZo.EventDelegate(e => done = true);
        boot.StartCoroutine(M3Server.inst.Login());
        // A failing login raises an error without eventDone, so the wait ends on either.
        Assert.True(StepUntil(() => done || errors.Count > errorCount, Frame));
    }

    /// <summary>Boots online against a server that lets the login in and answers every other call with the body.</summary>
    void BootOnlineAnswering(string body)
    {
        // The login reply carries a serverTime and the session "s1", which later calls are checked
        // to carry.
        PointGameAt(StartCannedServer(call => call == "login"
            ? Reply(200, "{\"serverTime\":" + Now() + ",\"result\":{\"session\":\"s1\"}}")
            : Reply(200, body)));
        BootAndListen();
        LogIn();
        Assert.True(M3Server.inst.IsConnected());
    }

    /// <summary>Runs a call on the boot object, as the callers run it on theirs, until its one callback has come, and a few frames more.</summary>
    void Call(IEnumerator call)
    {
        int before = calls.Count;
        boot.StartCoroutine(call);
        Assert.True(StepUntil(() => calls.Count > before, Frame));
        // The extra frames give a second callback time to appear, so an exact comparison of calls
        // catches a double callback.
        Frames(5);
    }

    /// <summary>Runs M3ServerProcessResults on a request to the url, as M3Server does, until it has ended.</summary>
    M3ServerProcessResults Process(string url, float frameSeconds = Frame)
    {
        var processor = new M3ServerProcessResults();
        bool ended = false;
        // The failure handler is Failure, so errors also land in calls; Then marks the end only
        // after ProcessResults has finished, including all its yields.
        boot.StartCoroutine(Then(processor.ProcessResults(new WWW(url, new WWWForm()), CallableWrapper.From(new Action<string>(Failure))), () => ended = true));
        Assert.True(StepUntil(() => ended, frameSeconds));
        return processor;
    }

    IEnumerator Then(IEnumerator job, Action after)
    {
        // Yielding the nested coroutine delays after() until job has run to completion.
        yield return boot.StartCoroutine(job);
        after();
    }

    /// <summary>
    /// Wraps an Action as IDisposable so that every kind of server can be closed through the one
    /// list.
    /// </summary>
    sealed class Stopper : IDisposable
    {
        readonly Action m_stop;
        public Stopper(Action stop) { m_stop = stop; }
        public void Dispose() { m_stop(); }
    }

    /// <summary>Re-implements IDisposable (WorldTest.Dispose is not virtual) to stop the test's servers after the world.</summary>
    public new void Dispose()
    {
        // Because the class lists IDisposable again, the interface call made by the test runner
        // maps to this method, not to the base one.
        base.Dispose();
        foreach (IDisposable server in servers) server.Dispose();
    }

    // ---- offline (the default: no address) ----

    [Fact]
    public void OfflineALoginEndsAtOnceInOneQuietOfflineError()
    {
        BootAndListen();
        bool done = false;
        M3Server.inst.eventDone += new DordaZo.EventDelegate(e => done = true);

        // Login runs as a coroutine; three frames are enough for the offline path to finish.
        boot.StartCoroutine(M3Server.inst.Login());
        Frames(3);

        Assert.False(M3Server.inst.IsConnected());
        Assert.False(done);
        Hashtable error = Assert.Single(errors);
        Assert.Equal("ErrorNetworkTimeout", error["error"]);
        // Only the presence of "shown" is checked, not its value.
        Assert.True(error.ContainsKey("shown"));
    }

    [Fact]
    public void OfflineEveryCallFailsAtOnceWithTheOfflineKey()
    {
        BootAndListen();
        M3ConsumableData consumable = M3Model.instance.GetConsumableByName("CONS01");

        // All six calls start without a frame in between.
        boot.StartCoroutine(M3Server.inst.StartLevel("LEVEL_1", Success, Failure));
        boot.StartCoroutine(M3Server.inst.UseConsumable(consumable, Success, Failure));
        boot.StartCoroutine(M3Server.inst.BuyItem("CONS01", CallableWrapper.From(new Action(Success)), CallableWrapper.From(new Action<string>(Failure))));
        boot.StartCoroutine(M3Server.inst.ContinueLevel(Success, Failure));
        boot.StartCoroutine(M3Server.inst.ConsumePendingReward("REWARD_1", ResultSuccess, Failure));
        // The continue menu's failure handler takes no error.
        boot.StartCoroutine(M3Server.inst.FailLevel(10, Success, () => calls.Add("failure")));
        // Taken before any frame runs: equal to the list after five frames, it proves each failure
        // callback ran inside StartCoroutine, before the first yield, and that nothing followed
        // later.
        string[] atOnce = calls.ToArray();
        Frames(5);

        Assert.Equal(new[] { "failure ErrorNetworkTimeout", "failure ErrorNetworkTimeout", "failure ErrorNetworkTimeout",
                             "failure ErrorNetworkTimeout", "failure ErrorNetworkTimeout", "failure" }, calls);
        Assert.Equal(calls, atOnce);
    }

    [Fact]
    public void OfflineEndLevelSucceedsWithNullSoTheCallerGrantsTheOfflineChest()
    {
        BootAndListen();

        boot.StartCoroutine(M3Server.inst.EndLevel("LEVEL_1", 5, 100, 7, 30, "HIDDEN_CHEST1", ResultSuccess, Failure));
        // Checked right after StartCoroutine, so the null success is delivered synchronously.
        Assert.Equal(new[] { "success null" }, calls);
        Frames(5);

        Assert.Equal(new[] { "success null" }, calls);
    }

    // ---- online, against the GameServer stand-in ----

    [Fact]
    public void OnlineALoginAgainstTheStandInServerConnectsAndTakesTheServerClock()
    {
        PointGameAt(StartGameServer());
        BootAndListen();
        // A value far from any real offset, so the range check afterwards proves the login
        // replaced it; server and device share a clock, and ±2 allows for second rounding.
        M3Server.deltaSeconds = 100000;

        LogIn();

        Assert.Empty(errors);
        Assert.True(M3Server.inst.IsConnected());
        Assert.InRange(M3Server.deltaSeconds, -2, 2);
    }

    [Fact]
    public void OnlineACallSucceedsOnceWithTheEchoedResult()
    {
        PointGameAt(StartGameServer());
        BootAndListen();
        LogIn();

        // The fourth number, 7, is checked as the reply's "stars", and it comes back as the text
        // "7".
        Call(M3Server.inst.EndLevel("LEVEL_3", 5, 100, 7, 30, "HIDDEN_CHEST1", ResultSuccess, Failure));
        Call(M3Server.inst.UseConsumable(M3Model.instance.GetConsumableByName("CONS01"), Success, Failure));

        Assert.Equal(new[] { "success result", "success" }, calls);
        Assert.Equal("LEVEL_3", lastResult["level"]);
        Assert.Equal("HIDDEN_CHEST1", lastResult["chest"]);
        Assert.Equal("7", lastResult["stars"]);
        Assert.True(M3Server.inst.IsConnected());
    }

    // ---- the receipt check of a real-money purchase ----

    /// <summary>Completes a paid purchase of the gold pack and waits until the receipt check has ended (bounded); gives "verified" or "refused" per outcome.</summary>
    List<string> BuyGoldPack()
    {
        var outcomes = new List<string>();
        // Both outcome events are counted, so a second outcome from one purchase would show as an
        // extra entry.
        M3Server.inst.eventVerifyReceiptSuccess += new DordaZo.EventDelegate(e => outcomes.Add("verified"));
        M3Server.inst.eventVerifyReceiptFailure += new DordaZo.EventDelegate(e => outcomes.Add("refused"));
        // Completes a store purchase of GOLD_100 with the receipt "r1".
        Unibiller.CompletePurchaseForTest("GOLD_100", "r1");
        // The result of the wait is not asserted; a missing outcome shows as an empty list at the
        // caller.
        StepUntil(() => outcomes.Count > 0, Frame);
        Frames(5);
        return outcomes;
    }

    [Fact]
    public void OnlineTheStandInServerRefusesAReceiptSoNoGoldIsCreditedAndTheReceiptIsDropped()
    {
        PointGameAt(StartGameServer());
        BootAndListen();
        LogIn();
        int gold = M3Model.instance.GetGold();

        Assert.Equal(new[] { "refused" }, BuyGoldPack());
        Assert.Equal(gold, M3Model.instance.GetGold());
        // A refused receipt clears the pending purchase to an empty string, while offline it stays
        // pending with the item id.
        Assert.Equal(string.Empty, M3Model.instance.m_kPlayer.GetPendingPurchase());
    }

    [Fact]
    public void OfflineAPaidPurchaseCreditsNoGoldAndKeepsTheReceiptPending()
    {
        BootAndListen();
        int gold = M3Model.instance.GetGold();

        Assert.Equal(new[] { "refused" }, BuyGoldPack());
        Assert.Equal(gold, M3Model.instance.GetGold());
        Assert.Contains("GOLD_100", M3Model.instance.m_kPlayer.GetPendingPurchase());
    }

    [Theory]
    [InlineData("true", true)]
    [InlineData("\"true\"", false)]
    [InlineData("1", false)]
    [InlineData("false", false)]
    public void GoldIsCreditedOnlyWhenTheServerAnswersVerifiedTrue(string verified, bool credited)
    {
        // Only the JSON literal true credits; the string "true", the number 1 and false all
        // refuse.
        BootOnlineAnswering("{\"result\":{\"verified\":" + verified + "}}");
        int gold = M3Model.instance.GetGold();

        Assert.Equal(new[] { credited ? "verified" : "refused" }, BuyGoldPack());
        // When credited, for example, the gold grows by the pack's configured m_quantity;
        // otherwise it is unchanged.
        Assert.Equal(gold + (credited ? M3Model.instance.GetGoldStoreItemById("GOLD_100").m_quantity : 0), M3Model.instance.GetGold());
        // The receipt and the item travel in the form of the verifyReceipt call.
        Assert.Contains(requests, r => r.StartsWith("verifyReceipt?") && r.Contains("receipt=r1") && r.Contains("item=GOLD_100"));
    }

    // ---- error paths of M3ServerProcessResults ----

    [Fact]
    public void AReplyThatDoesNotComeWithinTheDelayFailsWithTheTimeoutKey()
    {
        string url = StartSilentServer();
        BootAndListen();

        // Frames of 2 s of game time: the ten seconds of M3ServerProcessResults.MAX_DELAY pass in five.
        M3ServerProcessResults processor = Process(url + "startLevel", 2f);

        // No result, one failure callback and one error event, all with the timeout key.
        Assert.Null(processor.result);
        Assert.Equal(new[] { "failure ErrorNetworkTimeout" }, calls);
        Assert.Equal("ErrorNetworkTimeout", Assert.Single(errors)["error"]);
    }

    [Theory]
    [InlineData(500, "ErrorNetworkTimeout")]
    [InlineData(404, "ErrorNetworkTimeout")]
    [InlineData(401, "Error401")]
    public void AnHttpErrorFailsWithTheTimeoutKeyOrError401(int status, string key)
    {
        // The body is valid and carries a serverTime, so the failure comes from the status alone:
        // 500 and 404 give the timeout key, 401 gives Error401.
        string url = StartCannedServer(call => Reply(status, "{\"serverTime\":" + Now() + ",\"result\":{}}"));
        BootAndListen();

        M3ServerProcessResults processor = Process(url + "startLevel");

        Assert.Null(processor.result);
        Assert.Equal(new[] { "failure " + key }, calls);
        Assert.Equal(key, Assert.Single(errors)["error"]);
    }

    [Fact]
    public void AnUnreachableServerFailsWithTheTimeoutKey()
    {
        // The error text names the port, and any text with "401" in it counts as a 401.
        int port = Loopback.FreePort();
        while (port.ToString().Contains("401")) port = Loopback.FreePort();
        BootAndListen();

        // The probe listener of FreePort has been stopped, so the connection is refused.
        M3ServerProcessResults processor = Process("http://127.0.0.1:" + port + "/startLevel");

        Assert.Null(processor.result);
        Assert.Equal(new[] { "failure ErrorNetworkTimeout" }, calls);
    }

    [Theory]
    [InlineData("Error401", "Error401")]
    [InlineData("Session.Create.InvalidVersion", "Session.Create.InvalidVersion")]
    [InlineData("NoSuchKeyInTheTable", "ErrorNetworkTimeout")]
    public void AnErrorInTheResultFailsWithItsKeyAndAnUnknownKeyIsReplaced(string sent, string key)
    {
        // Status 200 with an error inside result: known keys pass through, an unknown key becomes
        // the timeout key.
        string url = StartCannedServer(call => Reply(200, "{\"serverTime\":" + Now() + ",\"result\":{\"error\":\"" + sent + "\"}}"));
        BootAndListen();

        M3ServerProcessResults processor = Process(url + "startLevel");

        Assert.Null(processor.result);
        Assert.Equal(new[] { "failure " + key }, calls);
        Assert.Equal(key, Assert.Single(errors)["error"]);
    }

    [Fact]
    public void AnOverLongErrorInTheResultIsReplacedByInvalidErrorInJson()
    {
        // A 501-character error text, with no serverTime in the reply.
        string url = StartCannedServer(call => Reply(200, "{\"result\":{\"error\":\"" + new string('x', 501) + "\"}}"));
        BootAndListen();

        Process(url + "startLevel");

        Assert.Equal(new[] { "failure InvalidErrorInJson" }, calls);
    }

    [Fact]
    public void AnErrorThatIsNoTextFailsWithTheDecodeErrorKeyAndLeavesNoResult()
    {
        // A number in place of error text gives JsonDecodeError and no result.
        string url = StartCannedServer(call => Reply(200, "{\"result\":{\"error\":5}}"));
        BootAndListen();

        M3ServerProcessResults processor = Process(url + "startLevel");

        Assert.Equal(new[] { "failure JsonDecodeError" }, calls);
        Assert.Null(processor.result);
    }

    [Fact]
    public void TheClockDeltaIsServerTimeMinusDeviceTime()
    {
        // Example: server time is device time plus 1000 s; the delta must land in 990 to 1000,
        // allowing for time passing and truncation to seconds.
        long server = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1000;
        string url = StartCannedServer(call => Reply(200, "{\"serverTime\":" + server + ",\"result\":{\"a\":1}}"));
        BootAndListen();

        M3ServerProcessResults processor = Process(url + "startLevel");

        Assert.InRange(M3Server.deltaSeconds, 990, 1000);
        // MiniJSON decodes the number 1 as the double 1.0.
        Assert.Equal(1.0, processor.result["a"]);
        // No success callback is passed to Process, and the failure one must not run.
        Assert.Empty(calls);
    }

    [Theory]
    [InlineData("this is no json")]
    [InlineData("{\"serverTime\":1,\"result\":[1,2]}")]
    [InlineData("")]
    public void AMalformedReplyLeavesNoResult(string body)
    {
        // Not JSON, a result that is an array, and an empty body: each leaves result null.
        string url = StartCannedServer(call => Reply(200, body));
        BootAndListen();

        M3ServerProcessResults processor = Process(url + "startLevel");

        Assert.Null(processor.result);
    }

    // ---- the session, against a server with set replies ----

    [Fact]
    public void AFailedLoginEndsInOneErrorAndStaysDisconnected()
    {
        // Every call, the login included, answers 500 with an empty body.
        PointGameAt(StartCannedServer(call => Reply(500, "")));
        BootAndListen();

        LogIn();
        // Frames after the login so that a second error would be seen.
        Frames(5);

        Assert.False(M3Server.inst.IsConnected());
        Assert.Equal("ErrorNetworkTimeout", Assert.Single(errors)["error"]);
    }

    [Theory]
    [InlineData(500, "ErrorNetworkTimeout", 30f)]
    [InlineData(401, "Error401", 1f)]
    public void AFailedCallDropsTheSessionAndOneLoginIsRetriedAfterTheRetryDelay(int status, string key, float delay)
    {
        // Counted with Interlocked because the answer runs on the listener's task; each login gets
        // a new session, "s1", "s2" and so on.
        int logins = 0;
        PointGameAt(StartCannedServer(call => call == "login"
            ? Reply(200, "{\"result\":{\"session\":\"s" + Interlocked.Increment(ref logins) + "\"}}")
            : Reply(status, "")));
        BootAndListen();
        LogIn();

        Call(M3Server.inst.StartLevel("LEVEL_1", Success, Failure));
        Assert.False(M3Server.inst.IsConnected());
        while (Time.time < failedAt + delay - 0.5f) Host.Step(0.1f);
        // Still one login, so no retry came early.
        Assert.Equal(1, logins);

        Assert.True(StepUntil(() => M3Server.inst.IsConnected(), Frame));
        Assert.Equal(2, logins);
        Assert.Equal(new[] { "failure " + key }, calls);
        // The retried login succeeds, so the only error is that of the failed call.
        Assert.Single(errors);
    }

    [Fact]
    public void EveryCallCarriesThePlayerAndTheSessionTokenOfTheLogin()
    {
        BootOnlineAnswering("{\"result\":{}}");

        Call(M3Server.inst.StartLevel("LEVEL_1", Success, Failure));

        Assert.Equal(new[] { "success" }, calls);
        string startLevel = Assert.Single(requests, r => r.StartsWith("startLevel?"));
        Assert.Contains("session=s1", startLevel);
        // The player id is escaped because requests keeps the form undecoded.
        Assert.Contains("playerid=" + Uri.EscapeDataString(M3Model.instance.m_kPlayer.m_playerId), startLevel);
    }

    [Fact]
    public void TheConfigDeltaOfALoginIsKeptAndLaidOverTheConfigAtTheNextStart()
    {
        string url = null;
        // The lambda captures the variable url, so it reads the address assigned here when a
        // request arrives.
        url = StartCannedServer(call => Reply(200, "{\"result\":{\"session\":\"s1\",\"delta\":{\"data\":{\"serverUrl\":\"" + url + "\",\"HintDelay\":\"9\"}}}}"));
        PointGameAt(url);
        BootAndListen();
        LogIn();
        // The delta is not applied to the running session.
        Assert.Equal(string.Empty, M3Model.instance.GetData("HintDelay", string.Empty));

        Reboot();

        Assert.Equal("9", M3Model.instance.GetData("HintDelay", string.Empty));
        // The delta carries serverUrl too, so the address survives the restart.
        Assert.True(M3Server.inst.HasAddress());
    }

    [Fact]
    public void AMalformedReplyToACallFailsOnceWithTheDecodeErrorKey()
    {
        // No serverTime and no JSON at all in the answer to calls after the login.
        BootOnlineAnswering("this is no json");

        Call(M3Server.inst.StartLevel("LEVEL_1", Success, Failure));

        Assert.Equal(new[] { "failure JsonDecodeError" }, calls);
    }

    [Fact]
    public void AnErrorInTheResultOfACallFailsOnceAndNeverSucceeds()
    {
        BootOnlineAnswering("{\"result\":{\"error\":\"Error401\"}}");

        Call(M3Server.inst.EndLevel("LEVEL_1", 5, 100, 7, 30, "HIDDEN_CHEST1", ResultSuccess, Failure));

        // An error in result calls Failure only; ResultSuccess never runs.
        Assert.Equal(new[] { "failure Error401" }, calls);
    }
}
