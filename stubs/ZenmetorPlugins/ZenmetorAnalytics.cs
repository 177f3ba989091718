// Stand-in for Zenmetor's analytics plug-in (Zenmetor.Plugins.ZenmetorAnalytics): the service
// interface the game implements and calls, and the factory it creates. The factory makes nothing.
using System.Collections.Generic;

namespace Zenmetor.Plugins.ZenmetorAnalytics
{
    public interface IZenmetorAnalytics
    {
        void LogInAppPurchaseInUsd(decimal price, string productId, string missionId, string missionType, string tier, int? hardCurrencyBalance, int? softCurrencyBalance, int? secondsInGame, IDictionary<string, object> userData);

        void LogAdvertisementDismissed(string placement, string network, string adType, IDictionary<string, object> userData);

        void TrackRevenueInUsd(decimal price, IDictionary<string, object> data);

        string GetAnalyticsDeviceIdentifier();
    }

    public class ZenmetorAnalyticsFactory
    {
    }
}
