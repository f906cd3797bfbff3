/*
 * Supplies the UI library's display texts by key from this assembly's embedded resources. Each
 * property asks the static ResourceManager for its key in the shared Culture on every read; keys
 * carry a panel prefix, such as DBOverview_ or ReportCreator_, that is part of the entry's name.
 */
using System.Globalization;
using System.Resources;

namespace BeldeVia.Training.UI.Properties
{
    /// <summary>
    /// The UI library's texts (Resources.resx).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Built once when the class is first used; the base name must match the embedded
        /// resources' qualified name or every read throws MissingManifestResourceException.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("BeldeVia.Training.UI.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Shared by every property and thread; null looks texts up in the current UI culture,
        /// falling back to the neutral resources.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        public static string SampleViewer_DropHint => ResourceManager.GetString("SampleViewer_DropHint", Culture);

        public static string About_LoadLicense => ResourceManager.GetString("About_LoadLicense", Culture);

        public static string Generic_LicenseSuccess => ResourceManager.GetString("Generic_LicenseSuccess", Culture);

        /// <summary>
        /// The DBOverview_ tooltip keys differ only in their middle words, so each must be typed
        /// exactly: a key with no entry reads null.
        /// </summary>
        public static string DBOverview_BlueFoundTooltip => ResourceManager.GetString("DBOverview_BlueFoundTooltip", Culture);

        public static string DBOverview_BluePrecisionTooltip => ResourceManager.GetString("DBOverview_BluePrecisionTooltip", Culture);

        public static string DBOverview_BlueRecallTooltip => ResourceManager.GetString("DBOverview_BlueRecallTooltip", Culture);

        public static string DBOverview_BlueTrainTooltip => ResourceManager.GetString("DBOverview_BlueTrainTooltip", Culture);

        public static string DBOverview_GreenFScoreTooltip => ResourceManager.GetString("DBOverview_GreenFScoreTooltip", Culture);

        public static string DBOverview_GreenNcTooltip => ResourceManager.GetString("DBOverview_GreenNcTooltip", Culture);

        public static string DBOverview_GreenPrecisionTooltip => ResourceManager.GetString("DBOverview_GreenPrecisionTooltip", Culture);

        public static string DBOverview_GreenRecallTooltip => ResourceManager.GetString("DBOverview_GreenRecallTooltip", Culture);

        public static string DBOverview_ModelFoundTooltip => ResourceManager.GetString("DBOverview_ModelFoundTooltip", Culture);

        public static string DBOverview_ModelPrecisionTooltip => ResourceManager.GetString("DBOverview_ModelPrecisionTooltip", Culture);

        public static string DBOverview_ModelRecallTooltip => ResourceManager.GetString("DBOverview_ModelRecallTooltip", Culture);

        public static string DBOverview_ModelTrainTooltip => ResourceManager.GetString("DBOverview_ModelTrainTooltip", Culture);

        /// <summary>
        /// These ReportCreator_ keys live in the UI library's resources, apart from the report
        /// creator plug-in's own file, so they are read through this class.
        /// </summary>
        public static string ReportCreator_ImageWidth => ResourceManager.GetString("ReportCreator_ImageWidth", Culture);

        public static string ReportCreator_ShowFileNames => ResourceManager.GetString("ReportCreator_ShowFileNames", Culture);

        public static string ReportCreator_ShowStatistics => ResourceManager.GetString("ReportCreator_ShowStatistics", Culture);

        public static string ReportCreator_ShowLabels => ResourceManager.GetString("ReportCreator_ShowLabels", Culture);

        public static string ReportCreator_Focused => ResourceManager.GetString("ReportCreator_Focused", Culture);
    }
}
