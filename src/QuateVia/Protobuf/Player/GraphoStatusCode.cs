namespace QuateVia.Protobuf.Player
{
    /// <summary>
    /// How a call to the game server ended.
    /// </summary>
    public enum GraphoStatusCode
    {
        /// <summary>
        /// OK is 0, the default, so an unset code reads as OK.
        /// </summary>
        OK,
        InvalidGroupName,
        NotFound,
        ConnectionFailed,
        ServerError
    }
}
