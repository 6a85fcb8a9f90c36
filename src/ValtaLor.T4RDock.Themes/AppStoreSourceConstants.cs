/*
 * Builds each store address by appending a fixed path to the AppStoreBaseUrl setting.
 */
namespace ValtaLor.T4RDock.Themes
{
    /// <summary>
    /// The web store's addresses, built from the AppStoreBaseUrl setting
    /// </summary>
    public static class AppStoreSourceConstants
    {
        /// <summary>
        /// Trailing slashes are trimmed and one is added back, so a setting ending in shop// yields
        /// shop/appstore.json; a missing setting throws here.
        /// </summary>
        private static string BaseUrl => ThemeManager.GetValue("AppStoreBaseUrl").TrimEnd('/') + "/";

        public static string GetAppStoreSourceUrl() => BaseUrl + "appstore.json";

        public static string GetMaintenanceDatesUrl() => BaseUrl + "maintenance?";

        public static string GetSupportUrl() => BaseUrl + "support";

        public static string GetFreeToolRegistrationUrl() => BaseUrl + "register";

        public static string GetTrialRequestUrl() => BaseUrl + "trial";
    }
}
