/*
 * Pays out a coin reward: if the level selector has a reward display and a player exists, it plays
 * an optional sound and spawns gems from spawnTransform toward the avatar, then adds the amount to
 * the player's coins.
 */
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    public class GemSpawner : MonoBehaviour
    {
        public Transform spawnTransform;
        public AudioClip spawnSound;
        public float spawnDelay = 0f;

        public void SpawnRewardGems(int amount)
        {
            if (AdventureMapLevelSelector.Instance.collectibleRewards != null && PlayerHandler.CurrentPlayer != null)
            {
                if (spawnSound != null)
                {
                    SoundEngine.Instance.Play(spawnSound, 1, 1);
                }
                // The balance is read before ChangeCoinCount, so it becomes the counter's starting
                // value.
                AdventureMapLevelSelector.Instance.collectibleRewards.SpawnCollectibles(
                    PlayerHandler.CurrentPlayer.progress.CoinCount, amount, spawnTransform.position, AvatarNavigator.Instance.transform.position, spawnDelay);
            }
            if (PlayerHandler.CurrentPlayer != null)
                PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(amount);
        }
    }
}
