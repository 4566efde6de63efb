// Stand-in for the Firebase SDK of the iOS host (Firebase.Core, Firebase.Crashlytics,
// Firebase.RemoteConfig, Firebase.Analytics). There is no Firebase service here: configuring,
// crash reporting and analytics do nothing, and a Remote Config fetch fails, so the config keeps
// its static defaults (empty string, zero).
using System;
using Foundation;

namespace Firebase.Core
{
    public static class App
    {
        public static void Configure()
        {
        }
    }
}

namespace Firebase.Crashlytics
{
    public class Crashlytics
    {
        public static Crashlytics SharedInstance { get; } = new Crashlytics();

        public void Init()
        {
        }

        public void SetCrashlyticsCollectionEnabled(bool enabled)
        {
        }

        public void SendUnsentReports()
        {
        }
    }
}

namespace Firebase.Analytics
{
    public static class Analytics
    {
        public static void LogEvent(string name, NSDictionary<NSString, NSObject> parameters)
        {
        }
    }
}

namespace Firebase.RemoteConfig
{
    public enum RemoteConfigFetchStatus : long
    {
        NoFetchYet,
        Success,
        Failure,
        Throttled,
    }

    public delegate void RemoteConfigFetchCompletionHandler(RemoteConfigFetchStatus status, NSError error);

    public class RemoteConfigValue
    {
        internal RemoteConfigValue(string stringValue)
        {
            StringValue = stringValue;
        }

        public string StringValue { get; }

        /// <summary>The value as a number (0 if it is not one).</summary>
        public NSNumber NumberValue => new NSNumber(double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : 0);
    }

    public class RemoteConfig
    {
        public static RemoteConfig SharedInstance { get; } = new RemoteConfig();

        /// <summary>There is no Remote Config service to reach: the fetch fails.</summary>
        public void Fetch(RemoteConfigFetchCompletionHandler completionHandler)
        {
            completionHandler?.Invoke(RemoteConfigFetchStatus.Failure, new NSError("com.google.remoteconfig.ErrorDomain", 8001, "Remote Config service is not available."));
        }

        /// <summary>Makes fetched values active; none was fetched.</summary>
        public void Activate()
        {
        }

        /// <summary>No value was fetched, so every key has the static default (empty string).</summary>
        public RemoteConfigValue GetConfigValue(string key)
        {
            return new RemoteConfigValue("");
        }
    }
}
