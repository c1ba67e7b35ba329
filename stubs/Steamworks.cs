/*
 * Stand-in for Steamworks.NET, a sign-in service that is not rebuilt: it answers with the id of
 * the user the host says is signed in, and 0 when nobody is.
 */
namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) => m_SteamID = id;
        public override string ToString() => m_SteamID.ToString();
    }

    public static class SteamUser
    {
        /// <summary>Set by the host that plays the Steam client.</summary>
        public static ulong SignedIn;
        public static CSteamID GetSteamID() => new CSteamID(SignedIn);
    }
}
