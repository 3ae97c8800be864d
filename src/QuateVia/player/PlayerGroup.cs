namespace QuateVia.player
{
    /// <summary>
    /// A group of players as the game server keeps it: its id there and its name.
    /// </summary>
    public class PlayerGroup
    {
        public long groupID;
        public string groupName;
    }
}
