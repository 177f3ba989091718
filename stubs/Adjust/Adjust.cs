// Stand-in for the Adjust SDK (com.adjust.sdk): tracking an event logs its token and revenue;
// nothing is sent.
using UnityEngine;

namespace com.adjust.sdk
{
    public class AdjustEvent
    {
        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        internal string EventToken { get; private set; }

        internal string Revenue { get; private set; }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount + " " + currency;
        }
    }

    public static class Adjust
    {
        public static void trackEvent(AdjustEvent adjustEvent)
        {
            Debug.Log("Adjust: event " + adjustEvent.EventToken + (adjustEvent.Revenue != null ? ", revenue " + adjustEvent.Revenue : string.Empty));
        }
    }
}
