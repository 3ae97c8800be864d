using QuateVia.Protobuf.Logging;

namespace QuateVia.player.stats
{
    /// <summary>
    /// A listener that the player data processor walks through the player's mini logs.
    /// Each On...Log and On...Trial answers whether it wants more.
    /// </summary>
    public interface IProcessPlayerData
    {
        void OnPlayerDataProcessBegin(Player player);

        /// <summary>
        /// Returning false ends only that kind of callback for the listener; its other callbacks,
        /// Begin and End still come.
        /// </summary>
        bool OnPlayerDataProcessLog(Player player, ProtoMiniLog log);

        bool OnPlayerDataProcessTrial(Player player, ProtoMiniLogTrial trial, ProtoMiniLog log);

        bool OnPlayerDataEndProcessLog(Player player, ProtoMiniLog log);

        void OnPlayerDataProcessEnd(Player player);
    }
}
