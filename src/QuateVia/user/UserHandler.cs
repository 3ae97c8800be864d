namespace QuateVia.user
{
    public class UserHandler
    {
        public static UserHandler Instance { get; private set; }

        public User CurrentUser { get; private set; }

        /// <summary>
        /// Starts with the local user and the players saved on this device.
        /// </summary>
        public static void CreateInstance()
        {
            // Calling this again replaces the instance and reloads from disk. Earlier references
            // keep the old user.
            Instance = new UserHandler { CurrentUser = User.LoadLocal() };
        }
    }
}
