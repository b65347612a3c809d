/*
 * Exposes read-only, application-scoped values from the application configuration, each looked up
 * by its key through the ApplicationSettingsBase indexer. Default is one shared, synchronized
 * instance, so every caller reads the same values. The test code also writes through that indexer
 * to change a value in memory.
 */
using System.Configuration;

namespace IPosUpdater.Properties
{
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        #region Properties

        /// <summary>
        /// Synchronized wraps the instance so the shared settings can be read from several threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        public string localDirectory
        {
            get { return (string)this["localDirectory"]; }
        }

        [ApplicationScopedSetting]
        public string serverDirectory
        {
            get { return (string)this["serverDirectory"]; }
        }

        [ApplicationScopedSetting]
        public int Month
        {
            // The cast is an unboxing, so the stored value must be a boxed int, or an
            // InvalidCastException is thrown.
            get { return (int)this["Month"]; }
        }

        [ApplicationScopedSetting]
        public int RetryCount
        {
            get { return (int)this["RetryCount"]; }
        }

        [ApplicationScopedSetting]
        public string ConnectionString
        {
            get { return (string)this["ConnectionString"]; }
        }

        #endregion Properties
    }
}
