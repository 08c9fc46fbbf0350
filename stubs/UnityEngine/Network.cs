// Stand-in for the Unity engine's legacy networking types that the managers name (NetworkPlayer,
// NetworkDisconnection, NetworkConnectionError, Network). There is no network session here.
namespace UnityEngine
{
    public struct NetworkPlayer
    {
        public string ipAddress { get { return "127.0.0.1"; } }
    }

    public enum NetworkDisconnection { LostConnection = 20, Disconnected = 19 }

    public enum NetworkConnectionError
    {
        NoError = 0, RSAPublicKeyMismatch = 21, InvalidPassword = 23, ConnectionFailed = 15, TooManyConnectedPlayers = 18,
        ConnectionBanned = 22, AlreadyConnectedToServer = 16, AlreadyConnectedToAnotherServer = -1, CreateSocketOrThreadFailure = -2,
        IncorrectParameters = -3, EmptyConnectTarget = -4, InternalDirectConnectFailed = -5, NATTargetNotConnected = 69,
        NATTargetConnectionLost = 71, NATPunchthroughFailed = 73
    }

    public static partial class Network
    {
        public static void RemoveRPCs(NetworkPlayer player) { }
        public static void DestroyPlayerObjects(NetworkPlayer player) { }
    }
}
