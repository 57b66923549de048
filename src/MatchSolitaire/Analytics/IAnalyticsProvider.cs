using System.Collections.Generic;

namespace MatchSolitaire.Analytics
{
    public interface IAnalyticsProvider
    {
        /// <summary>
        /// Logs an event; parameter values are string, long or double.
        /// </summary>
        void LogEvent(string eventName, IDictionary<string, object> parameters);
    }
}
