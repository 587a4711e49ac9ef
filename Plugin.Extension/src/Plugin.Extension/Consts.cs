/*
 * Compile-time constants for the plugin: a license module number, a user PIN, two service URLs,
 * release labels, and the project, source and plugin names plus a port.
 */
namespace Plugin.Extension
{
    public static class Consts
    {
        public const int PluginLicenseModuleId = 21016318;
        public const string IikoUserPin = "<IIKO_USER_PIN>";
        public const string SentryDsn = "https://<SENTRY_PUBLIC_KEY>@sentry.example/60";
        public const string ElkUrl = "https://logs.example";
       
        /// <summary>
        /// Being const, each value is copied into every assembly that references it, so a change
        /// takes effect there only after that assembly is rebuilt.
        /// </summary>
        public const string ReleaseVersion = "3.4.0";
        public const string ReleaseType = "dev";

        // Module specific settings
        public const string ProjectName = "iiko-bit";
        public const string SourceName = "plugin";
        public const string PluginName = "Plugin.EvbeNor";
        public const int PluginPort = 8099;
    }
}
