// Stand-in for the Chartboost ads SDK (Chartboost.CBBinding): no ads here; every call does nothing and may be repeated.
namespace Chartboost
{
    public static class CBBinding
    {
        public static void init(string appId, string appSignature) { }

        public static void pause(bool paused) { }

        public static void destroy() { }
    }
}
