/*
 * Internal contract for platform pieces: building a platform configuration, creating a token
 * client for a player id, and fetching player stats from a native client pointer through a
 * callback.
 */
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.Native.PInvoke;

namespace GooglePlayGames
{
    internal interface IClientImpl
    {
        GooglePlayGames.Native.PInvoke.PlatformConfiguration CreatePlatformConfiguration();

        TokenClient CreateTokenClient(string playerId, bool reset);

        void GetPlayerStats(IntPtr apiClientPtr,
            Action<CommonStatusCodes, BasicApi.PlayerStats> callback);
    }
}
