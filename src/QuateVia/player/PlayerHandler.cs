/*
 * Holds the player the game is currently played as, which LoadLocalPlayer sets from the local
 * user's players and logs with a summary of its coins, passed levels and mini logs.
 */
using UnityEngine;
using QuateVia.user;

namespace QuateVia.player
{
    public static class PlayerHandler
    {
        public static Player CurrentPlayer { get; set; }

        /// <summary>
        /// Loads the local user's first player, or creates one when there is none.
        /// </summary>
        public static void LoadLocalPlayer()
        {
            UserHandler.CreateInstance();
            User user = UserHandler.Instance.CurrentUser;
            // The first stored player is reused; with no players the count is zero, so the new
            // player is named "Player 1".
            CurrentPlayer = user.Players.Count > 0 ? user.Players[0] : user.CreatePlayer("Player " + (user.Players.Count + 1));
            Debug.Log("Player " + CurrentPlayer.playerName + " (" + CurrentPlayer.playerID + ") loaded: " + CurrentPlayer.progress.CoinCount + " coins, " + CurrentPlayer.playedLevels.GetTimesPassed() + " levels passed, " + CurrentPlayer.MiniLogs.miniLogs.Count + " mini logs");
        }
    }
}
