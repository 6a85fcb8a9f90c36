using System;

namespace ValtaLor.T4RDock.Themes
{
    /// <summary>
    /// Hands the dock's vendor and language to the apps loaded into Revit's application domain
    /// </summary>
    public static class ConfigAppDomain
    {
        /// <summary>
        /// These keys are shared with the apps that read them through AppDomain.GetData, so
        /// renaming them breaks those apps.
        /// </summary>
        public const string VendorKey = "T4RDock.Vendor";
        public const string LanguageKey = "T4RDock.Language";

        public static void SetDockVendorDomainValue()
        {
            // Set on the current AppDomain, so only code loaded into the same domain sees it.
            AppDomain.CurrentDomain.SetData(VendorKey, ThemeManager.GetVendorValue());
        }

        public static void SetDesiredLanguage(string language)
        {
            AppDomain.CurrentDomain.SetData(LanguageKey, language);
        }
    }
}
