/*
 * Enums that choose between cache-or-network and network-only reads, and that shape leaderboard
 * queries by time span, collection, and where results start.
 */
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public enum DataSource
    {
        ReadCacheOrNetwork = 0,
        ReadNetworkOnly = 1
    }

    public enum LeaderboardTimeSpan
    {
        Daily = 1,
        Weekly = 2,
        AllTime = 3
    }

    public enum LeaderboardCollection
    {
        Public = 1,
        Social = 2
    }

    public enum LeaderboardStart
    {
        TopScores = 1,
        PlayerCentered = 2
    }
}
