namespace QuateVia.player
{
    /// <summary>
    /// Player data that the saver writes: it serializes itself and knows where it is stored.
    /// </summary>
    public interface ISaveablePlayerData
    {
        long PlayerID { get; set; }

        byte[] Serialize();

        /// <summary>
        /// data is what Serialize returned; the saver calls Serialize and then this.
        /// </summary>
        void SaveToDisk(byte[] data);
    }
}
