namespace QuateVia.player.stats
{
    /// <summary>
    /// The processor that keeps the statistics shown of a player.
    /// </summary>
    public interface IPlayerStatsProvider : IProcessPlayerData
    {
    }
}
