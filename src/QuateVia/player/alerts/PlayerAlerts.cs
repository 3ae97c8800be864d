using System.Collections.Generic;
using QuateVia.player.stats;

namespace QuateVia.player.alerts
{
    /// <summary>
    /// The alerts that processing the player's data raised, such as a low overall percentage.
    /// </summary>
    public class PlayerAlerts
    {
        private readonly List<string> alerts = new List<string>();

        public IList<string> All
        {
            get { return alerts; }
        }

        public void Add(string alert)
        {
            // An alert is kept once however often it is raised.
            if (!alerts.Contains(alert))
                alerts.Add(alert);
        }

        /// <summary>
        /// Removes the alerts of a kind: the kind itself, and kind:detail.
        /// </summary>
        public void Remove(string kind)
        {
            // Only the exact kind or the kind followed by a colon goes; "letterMistakesX" would
            // stay.
            alerts.RemoveAll(a => a == kind || a.StartsWith(kind + ":"));
        }

        public void SerializeTo(ProgressOverview overview)
        {
            if (overview != null)
                overview.SetAlerts(alerts);
        }
    }
}
