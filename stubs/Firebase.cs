// Stand-in for Firebase Remote Config: defaults and values; there is no backend here, so a fetch is reported failed.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Firebase.RemoteConfig
{
    public enum LastFetchStatus { Success, Failure, Pending }
    public enum FetchFailureReason { Invalid, Throttled, Error }

    public class ConfigInfo
    {
        public LastFetchStatus LastFetchStatus;
        public FetchFailureReason LastFetchFailureReason;
    }

    public struct ConfigValue
    {
        internal string value;
        public string StringValue => value ?? "";
        public double DoubleValue => double.Parse(StringValue, CultureInfo.InvariantCulture);
    }

    public static class FirebaseRemoteConfig
    {
        static Dictionary<string, string> values;
        public static ConfigInfo Info { get; private set; }

        public static void SetDefaults(IDictionary<string, object> defaults)
        {
            values ??= new Dictionary<string, string>();
            foreach (var pair in defaults) values[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
        }

        public static ConfigValue GetValue(string key) => new ConfigValue { value = values != null && values.TryGetValue(key, out var v) ? v : null };

        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            Info = new ConfigInfo { LastFetchStatus = LastFetchStatus.Failure, LastFetchFailureReason = FetchFailureReason.Error };
            return Task.CompletedTask;
        }

        /// <summary>
        /// This always returns false, so only values set through SetDefaults are ever read.
        /// </summary>
        public static bool ActivateFetched() => false;
    }
}
