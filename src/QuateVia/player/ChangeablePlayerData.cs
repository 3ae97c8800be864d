/*
 * Abstract base for player data that subclasses serialize and save to disk. After changing data, a
 * subclass calls Changed, which first raises ProgressChangeEvent to its subscribers and then hands
 * the object to PlayerDataSaver with the same importance.
 */
using QuateVia.user;
using QuateVia.player;

namespace QuateVia.player
{
    public abstract class ChangeablePlayerData : ISaveablePlayerData
    {


        public delegate void ProgressChangeEventType(DataChangeImportance importance);
        private ProgressChangeEventType _progressChangeEvent;

        // MUST be always triggered with Changed() to reflect the actual chance to changed data
        public event ProgressChangeEventType ProgressChangeEvent
        {
            // Subscriptions go through DelegateHelper.RegisterEvent, while removal is a plain
            // delegate subtraction.
            add { _progressChangeEvent = (ProgressChangeEventType)DelegateHelper.RegisterEvent(_progressChangeEvent, value); }
            remove { _progressChangeEvent -= value; }
        }


        public virtual long PlayerID { get; set; }


        public abstract void SaveToDisk(byte[] data);




        /// <summary>
        /// The two steps run independently; a missing listener or saver only logs a warning, and
        /// only while the application is playing.
        /// </summary>
        protected virtual void Changed(DataChangeImportance importance = DataChangeImportance.Normal)
        {
            if (_progressChangeEvent != null)
                _progressChangeEvent.Invoke(importance);
            else if (UnityEngine.Application.isPlaying)
                UnityEngine.Debug.LogWarning("No listeners for data change event - should be at least Player");

            if (PlayerDataSaver.Instance != null)
            {
                PlayerDataSaver.Instance.SubmitChangedData(this, importance);
            }
            else if (UnityEngine.Application.isPlaying)
                UnityEngine.Debug.LogWarning("No PlayerDataSaver instance!");
        }

        public abstract byte[] Serialize();


        public Player GetPlayer()
        {
            return UserHandler.Instance.CurrentUser.GetPlayer(PlayerID);
        }
    }
}
