using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar.items;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector
{
    /// <summary>
    /// The screen the player chooses levels in: offers the player's queued levels next, leaves the module when the
    /// game quits, and takes the cheats' levels key (L) and the avatar scaling.
    /// </summary>
    public abstract class BaseLevelSelector : MonoBehaviour
    {
        private bool listening;

        protected virtual void Start()
        {
            // StopListening removes both handlers when the scene ends or the selector exits, so
            // they do not outlive the scene.
            Game.Instance.QuitEvent += OnQuit;
            Game.Instance.SceneEndedEvent += StopListening;
            listening = true;
            HandleLevelQueue();
        }

        private void Update()
        {
            ILevelSelectorInput input = this as ILevelSelectorInput;
            // The cheat needs cheats enabled and the subclass's consent. Inputs must also be on,
            // unless the selector has no ILevelSelectorInput.
            if (Ekapeli.CheatsEnabled && GInput.GetKeyDown(KeyCode.L) && (input == null || input.EnableInputs) && AllowLevelsCheat())
            {
                Debug.Log("Levels cheat");
                ProcessLevelCheat();
            }
        }

        private void OnQuit()
        {
            // Unity's == is false here for a destroyed selector that the quit event still reaches.
            if (this != null)
                ExitModule();
        }

        private void StopListening()
        {
            Game.Instance.QuitEvent -= OnQuit;
            Game.Instance.SceneEndedEvent -= StopListening;
            listening = false;
        }

        protected internal abstract bool AllowLevelsCheat();

        protected internal abstract void ProcessLevelCheat();

        /// <summary>
        /// Leaves the level selector (the game quits); false when it was left already.
        /// </summary>
        public virtual bool ExitModule()
        {
            // listening keeps StopListening from running twice.
            if (!listening)
                return false;
            StopListening();
            Debug.Log("Level selector " + name + " exited");
            return true;
        }

        /// <summary>
        /// Whether the avatar may be scaled so; the selector may change the scale.
        /// </summary>
        public abstract bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart);

        public abstract void OnAvatarScaleFinished();

        internal abstract void RecreateNextPlayLevels(bool forceRecreate = false);

        /// <summary>
        /// Takes the levels queued for the player (by the dimension triggers) and offers them as the next levels.
        /// </summary>
        protected void HandleLevelQueue()
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            List<string> queue = progress.GetSetting<List<string>>(ProgressID.levelQueue, null);
            if (queue == null || queue.Count == 0)
                return;
            // The queue is removed before the names are looked up, so a queue naming only unknown
            // levels is dropped and not tried again.
            progress.RemoveSetting(ProgressID.levelQueue);
            List<GameLevel> levels = new List<GameLevel>();
            foreach (string levelName in queue)
            {
                GameLevel level = GameLevels.Instance.GetLevel(levelName);
                if (level == null)
                    Debug.LogWarning("Queued level " + levelName + " not found");
                else
                    levels.Add(level.DeepCopy());
            }
            if (levels.Count == 0)
                return;
            new GenericModuleChooser().ChooseGenericModules(levels);
            AdventureState.Instance.SetNextPlayLevels(levels);
            progress.SetSetting(ProgressID.MapHasQueuedLevel, true);
            Debug.Log("Queued levels offered next: " + string.Join(", ", levels.ConvertAll(l => l.FullName)));
        }
    }

    /// <summary>
    /// A level selector whose inputs (clicks on the map, the buttons) can be turned off.
    /// </summary>
    public interface ILevelSelectorInput
    {
        bool EnableInputs { get; set; }
    }
}
