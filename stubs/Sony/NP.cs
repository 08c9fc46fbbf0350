// Stand-in for the PS Vita NP toolkit plugin (Sony.NP): no PSN here. Nobody signs in, trophies are not available, the store is empty and a purchase ends unpaid; every event is delivered by the next Main.Update().
#pragma warning disable CS0067 // events only a device would raise
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Sony.NP.Messages
{
    /// <summary>What every plugin event hands its handlers.</summary>
    public struct PluginMessage
    {
        public string type;
        public string Text;
        public int Int;
    }
}

namespace Sony.NP
{
    using Sony.NP.Messages;

    public enum ErrorCode { NP_OK, NP_ERR_FAILED }

    public struct ResultCode
    {
        public string className;
        public ErrorCode lastError;
        public int lastErrorSCE;
    }

    public static class Main
    {
        public const int kNpToolkitCreate_CacheTrophyIcons = 1;

        public static event Action<PluginMessage> OnNPInitialized, OnLog, OnLogWarning, OnLogError;

        static readonly List<Action> s_pending = new List<Action>();

        public static void Initialize(int flags)
        {
            Post(() => OnNPInitialized?.Invoke(Message("OnNPInitialized", "NP toolkit started (stand-in: no PSN)")));
        }

        /// <summary>Delivers the events posted since the last call; events posted by their handlers wait for the next one.</summary>
        public static void Update()
        {
            if (s_pending.Count == 0) return;
            Action[] due = s_pending.ToArray();
            s_pending.Clear();
            foreach (Action a in due) a();
        }

        internal static void Post(Action a) { s_pending.Add(a); }

        /// <summary>A new run of the app (Host.Reset): the back ends of the run before no longer listen to the SDK, and nothing it posted is pending.</summary>
        internal static void Reset()
        {
            foreach (Type t in typeof(Main).Assembly.GetTypes())
                if (t.Namespace != null && t.Namespace.StartsWith("Sony"))
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                        if (typeof(Delegate).IsAssignableFrom(f.FieldType)) f.SetValue(null, null);
            s_pending.Clear();
        }

        internal static PluginMessage Message(string type, string text)
        {
            return new PluginMessage { type = type, Text = text };
        }

        internal static ResultCode Ok(string className)
        {
            return new ResultCode { className = className, lastError = ErrorCode.NP_OK };
        }
    }

    public static class System
    {
        public static bool IsConnected { get { return false; } }

        public static event Action<PluginMessage> OnSysEvent, OnSysResume, OnConnectionUp, OnConnectionDown, OnSysNpMessageArrived;

        public static void GetLastError(ref ResultCode result) { result = Main.Ok("System"); }

        /// <summary>The application comes back to the front (after a store page closes).</summary>
        internal static void PostResume()
        {
            Main.Post(() => OnSysResume?.Invoke(Main.Message("OnSysResume", "resumed")));
        }
    }

    public static class User
    {
        public static bool IsSignedIn { get { return false; } }

        public static event Action<PluginMessage> OnSignedIn, OnSignedOut, OnSignInError;

        static ResultCode s_lastSignInError = Main.Ok("User");

        /// <summary>PSN is not reachable: the answer is a sign-in error.</summary>
        public static void SignIn()
        {
            Main.Post(() =>
            {
                s_lastSignInError = new ResultCode { className = "User", lastError = ErrorCode.NP_ERR_FAILED };
                OnSignInError?.Invoke(Main.Message("OnSignInError", "PSN is not available"));
            });
        }

        public static void GetLastSignInError(ref ResultCode result) { result = s_lastSignInError; }
    }

    public static class Trophies
    {
        public static bool TrophiesAreAvailable { get { return false; } }

        public static event Action<PluginMessage> OnAwardedTrophy, OnAwardTrophyFailed, OnAlreadyAwardedTrophy, OnUnlockedPlatinum;

        public static void AwardTrophy(int index)
        {
            Main.Post(() => OnAwardTrophyFailed?.Invoke(new PluginMessage { type = "OnAwardTrophyFailed", Text = "trophies are not available", Int = index }));
        }
    }

    /// <summary>The store: sessions open, the product list is empty, and a checkout closes without buying.</summary>
    public static class Commerce
    {
        public class CommerceProductInfo
        {
            public string productId, productName, shortDescription, price;
        }

        public class CommerceProductInfoDetailed
        {
            public string skuId;
        }

        public class CommerceEntitlement
        {
        }

        public static event Action<PluginMessage> OnSessionCreated, OnSessionAborted, OnGotProductList, OnGotProductInfo, OnCheckoutStarted, OnCheckoutFinished, OnError;

        static int s_busy;
        static string s_detailedId = string.Empty;

        public static bool IsBusy() { return s_busy > 0; }

        public static ErrorCode CreateSession() { return Answer(() => OnSessionCreated, "OnSessionCreated"); }

        public static ErrorCode RequestProductList(string category) { return Answer(() => OnGotProductList, "OnGotProductList"); }

        public static CommerceProductInfo[] GetProductList() { return new CommerceProductInfo[0]; }

        public static ErrorCode RequestDetailedProductInfo(string productId)
        {
            s_detailedId = productId ?? string.Empty;
            return Answer(() => OnGotProductInfo, "OnGotProductInfo");
        }

        public static CommerceProductInfoDetailed GetDetailedProductInfo() { return new CommerceProductInfoDetailed { skuId = s_detailedId }; }

        public static ErrorCode Checkout(string[] skuIds)
        {
            Answer(() => OnCheckoutStarted, "OnCheckoutStarted");
            return Answer(() => OnCheckoutFinished, "OnCheckoutFinished");
        }

        /// <summary>The product page cannot be shown: the application resumes at once.</summary>
        public static ErrorCode BrowseProduct(string productId)
        {
            System.PostResume();
            return ErrorCode.NP_OK;
        }

        public static void GetLastError(ref ResultCode result) { result = Main.Ok("Commerce"); }

        static ErrorCode Answer(Func<Action<PluginMessage>> handler, string type)
        {
            s_busy++;
            Main.Post(() => { s_busy--; handler()?.Invoke(Main.Message(type, string.Empty)); });
            return ErrorCode.NP_OK;
        }
    }

    /// <summary>Tickets come back without entitlements: nothing was ever bought.</summary>
    public static class Ticketing
    {
        public class Ticket
        {
            public byte[] data = new byte[0];
            public int dataSize;
        }

        public class TicketEntitlement
        {
        }

        public static event Action<PluginMessage> OnGotTicket, OnError;

        static int s_busy;

        public static bool IsBusy() { return s_busy > 0; }

        public static ErrorCode RequestTicket()
        {
            s_busy++;
            Main.Post(() => { s_busy--; OnGotTicket?.Invoke(Main.Message("OnGotTicket", string.Empty)); });
            return ErrorCode.NP_OK;
        }

        public static Ticket GetTicket() { return new Ticket(); }

        public static TicketEntitlement[] GetTicketEntitlements(Ticket ticket) { return new TicketEntitlement[0]; }

        public static void GetLastError(ref ResultCode result) { result = Main.Ok("Ticketing"); }
    }
}
