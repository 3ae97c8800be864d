using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// Runs actions after a delay (scaled time), on the persistent object so they outlive scene changes.
    /// </summary>
    public class EventScheduler : MonoBehaviour
    {
        /// <summary>
        /// A default-constructed handle has id 0, which matches no event because ids start at 1.
        /// </summary>
        public struct ScheduledEvent
        {
            internal int id;
        }

        private class Entry
        {
            public int id;
            public float time;
            public DefaultDelegate action;
        }

        private static EventScheduler _instance;
        private readonly List<Entry> events = new List<Entry>();
        private int lastID;

        public static EventScheduler Instance
        {
            get
            {
                // Unity's == treats a destroyed component as null, so after destruction the
                // component is fetched or added again.
                if (_instance == null)
                    _instance = Game.PersistentObject.AddOrGetComponent<EventScheduler>();
                return _instance;
            }
        }

        public ScheduledEvent ScheduleEvent(DefaultDelegate action, float delay)
        {
            // Measured in scaled Time.time, so events wait while timeScale is 0. A delay of zero
            // or less runs on the next Update.
            events.Add(new Entry { id = ++lastID, time = Time.time + delay, action = action });
            return new ScheduledEvent { id = lastID };
        }

        public void RemoveScheduledEvent(ScheduledEvent scheduled)
        {
            events.RemoveAll(e => e.id == scheduled.id);
        }

        private void Update()
        {
            // FindAll copies the due entries, so actions may schedule or remove events during the
            // loop. A due event removed by an earlier action in the same frame still runs.
            foreach (Entry e in events.FindAll(e => e.time <= Time.time))
            {
                events.Remove(e);
                try
                {
                    e.action();
                }
                catch (Exception ex)
                {
                    // A throwing action is logged and does not stop the remaining ones.
                    Debug.LogException(ex);
                }
            }
        }
    }

    /// <summary>
    /// A scene chosen in the inspector, kept by its name.
    /// </summary>
    [Serializable]
    public class SceneField
    {
        public string sceneName;

        /// <summary>
        /// Converting a null field throws a NullReferenceException.
        /// </summary>
        public static implicit operator string(SceneField field)
        {
            return field.sceneName;
        }
    }

    /// <summary>
    /// Shows a flags enum field as a bit mask in the inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BitMaskAttribute : Attribute
    {
    }
}
