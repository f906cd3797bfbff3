/*
 * Supplies the report creator plug-in's display texts by key from this assembly's embedded
 * resources. Every text property is evaluated on each read: it passes its own key and the shared
 * Culture to the one static ResourceManager, so nothing is cached here and a change of Culture
 * shows in every later read. The key string in each getter, not the property name, decides which
 * entry is read, so the two must be renamed together.
 */
using System.Globalization;
using System.Resources;

namespace PluginResources.ReportCreator
{
    /// <summary>
    /// The report creator's texts (Resources.resx).
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// The base name must equal the resource file's namespace-qualified name in this assembly;
        /// if it does not, every getter throws MissingManifestResourceException on first use rather
        /// than returning null.
        /// </summary>
        public static ResourceManager ResourceManager { get; } = new ResourceManager("PluginResources.ReportCreator.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Static and shared by all readers on all threads: null uses the current UI culture.
        /// Lookup falls back along the culture chain, so with de-AT set a text missing there is
        /// taken from de, then from the neutral resources.
        /// </summary>
        public static CultureInfo Culture { get; set; }

        /// <summary>
        /// A key absent from every culture makes GetString return null, which the caller then
        /// receives as the text.
        /// </summary>
        public static string CreateDatabaseReport => ResourceManager.GetString("CreateDatabaseReport", Culture);

        public static string CreateReport => ResourceManager.GetString("CreateReport", Culture);

        public static string CreatesAReport => ResourceManager.GetString("CreatesAReport", Culture);

        public static string OpenReportCreator => ResourceManager.GetString("OpenReportCreator", Culture);

        public static string ReportCreator => ResourceManager.GetString("ReportCreator", Culture);

        /// <summary>
        /// Keys are matched case-sensitively, so this key must keep its exact capitals.
        /// </summary>
        public static string AUC => ResourceManager.GetString("AUC", Culture);

        public static string Actual => ResourceManager.GetString("Actual", Culture);

        public static string AreaUnderCurveValueSummariesThisCurveWhereasThe => ResourceManager.GetString("AreaUnderCurveValueSummariesThisCurveWhereasThe", Culture);

        public static string Bad => ResourceManager.GetString("Bad", Culture);

        public static string CreatingReport => ResourceManager.GetString("CreatingReport", Culture);

        public static string Date => ResourceManager.GetString("Date", Culture);

        public static string Distribution => ResourceManager.GetString("Distribution", Culture);

        public static string FScore => ResourceManager.GetString("FScore", Culture);

        /// <summary>
        /// The __2 suffix belongs to the key: FScore and FScore__2 are two separate entries that
        /// may hold different texts.
        /// </summary>
        public static string FScore__2 => ResourceManager.GetString("FScore__2", Culture);

        public static string Feature => ResourceManager.GetString("Feature", Culture);

        public static string Feature0Score10Position20Angle => ResourceManager.GetString("Feature0Score10Position20Angle", Culture);

        public static string Features => ResourceManager.GetString("Features", Culture);

        public static string Found => ResourceManager.GetString("Found", Culture);

        /// <summary>
        /// As with FScore__2, this reads its own entry, not the one of Found.
        /// </summary>
        public static string Found__2 => ResourceManager.GetString("Found__2", Culture);

        public static string Good => ResourceManager.GetString("Good", Culture);

        public static string HowToReadTheGraphs => ResourceManager.GetString("HowToReadTheGraphs", Culture);

        public static string HowToReadTheStatistics => ResourceManager.GetString("HowToReadTheStatistics", Culture);

        /// <summary>
        /// Each long name here is the key itself, however long; the lookup needs it in full.
        /// </summary>
        public static string InBetweenThoseLinesIsAGreyZoneInWhichThePieces => ResourceManager.GetString("InBetweenThoseLinesIsAGreyZoneInWhichThePieces", Culture);

        public static string Inter => ResourceManager.GetString("Inter", Culture);

        public static string Match0Score10Orientation => ResourceManager.GetString("Match0Score10Orientation", Culture);

        public static string Model => ResourceManager.GetString("Model", Culture);

        public static string Models => ResourceManager.GetString("Models", Culture);

        public static string NameOfTheModel => ResourceManager.GetString("NameOfTheModel", Culture);

        public static string NumberOfImagesTrainedTotalNumberOfImagesHaving => ResourceManager.GetString("NumberOfImagesTrainedTotalNumberOfImagesHaving", Culture);

        public static string NumberOfViewsTrainedTotalNumberOfViewsLabeled => ResourceManager.GetString("NumberOfViewsTrainedTotalNumberOfViewsLabeled", Culture);

        public static string Original => ResourceManager.GetString("Original", Culture);

        public static string Prec => ResourceManager.GetString("Prec", Culture);

        public static string Precision => ResourceManager.GetString("Precision", Culture);

        public static string Predicted => ResourceManager.GetString("Predicted", Culture);

        public static string ProcessingTime0010Msec => ResourceManager.GetString("ProcessingTime0010Msec", Culture);

        public static string ROCReceiverOperatingCharacteristic => ResourceManager.GetString("ROCReceiverOperatingCharacteristic", Culture);

        public static string Recall => ResourceManager.GetString("Recall", Culture);

        /// <summary>
        /// Recall and Recall__2 look up two distinct keys; which one is shown is up to the caller.
        /// </summary>
        public static string Recall__2 => ResourceManager.GetString("Recall__2", Culture);

        public static string Region0Score10Area20Center => ResourceManager.GetString("Region0Score10Area20Center", Culture);

        /// <summary>
        /// Like every property here, this returns the stored text as it is, with no formatting
        /// applied.
        /// </summary>
        public static string Showing0ViewsAccordingToFilter1 => ResourceManager.GetString("Showing0ViewsAccordingToFilter1", Culture);

        public static string ShowsTheNormalizedDistributionOfTheDeviationForBad => ResourceManager.GetString("ShowsTheNormalizedDistributionOfTheDeviationForBad", Culture);

        public static string ShowsTheSeparationOfTheClassesForAllPossible => ResourceManager.GetString("ShowsTheSeparationOfTheClassesForAllPossible", Culture);

        public static string Tag => ResourceManager.GetString("Tag", Culture);

        public static string TagOfTheClass => ResourceManager.GetString("TagOfTheClass", Culture);

        public static string TestSet0Views => ResourceManager.GetString("TestSet0Views", Culture);

        /// <summary>
        /// A key may be a single word; it is still looked up as a whole entry per culture.
        /// </summary>
        public static string The => ResourceManager.GetString("The", Culture);

        public static string TheConfusionMatrixIllustratesTheSeparationBetween => ResourceManager.GetString("TheConfusionMatrixIllustratesTheSeparationBetween", Culture);

        public static string TheGreenLineRepresentsTheThresholdBelowWhichAPiece => ResourceManager.GetString("TheGreenLineRepresentsTheThresholdBelowWhichAPiece", Culture);

        public static string TheRightmostColumnShowsifAnyTheNotClassified => ResourceManager.GetString("TheRightmostColumnShowsifAnyTheNotClassified", Culture);

        public static string TheTableShowsTheClassificationMetricsOverThe => ResourceManager.GetString("TheTableShowsTheClassificationMetricsOverThe", Culture);

        public static string Tool => ResourceManager.GetString("Tool", Culture);

        public static string Total => ResourceManager.GetString("Total", Culture);

        /// <summary>
        /// The key keeps its spelling exactly as written, since the lookup matches it character for
        /// character.
        /// </summary>
        public static string TotalNumberOfImagesCalssifiedWithThisTag => ResourceManager.GetString("TotalNumberOfImagesCalssifiedWithThisTag", Culture);

        public static string TotalNumberOfViewsClassifiedAsTheCorrespondingTag => ResourceManager.GetString("TotalNumberOfViewsClassifiedAsTheCorrespondingTag", Culture);

        public static string Train => ResourceManager.GetString("Train", Culture);

        /// <summary>
        /// Train__2 is likewise a separate key from Train.
        /// </summary>
        public static string Train__2 => ResourceManager.GetString("Train__2", Culture);

        public static string Trained => ResourceManager.GetString("Trained", Culture);

        public static string TrainingSet0Views => ResourceManager.GetString("TrainingSet0Views", Culture);

        public static string Untrained => ResourceManager.GetString("Untrained", Culture);

        public static string Views => ResourceManager.GetString("Views", Culture);

        /// <summary>
        /// The leading underscore is part of the key, so the property and its entry are spelled
        /// alike.
        /// </summary>
        public static string _0Classes => ResourceManager.GetString("_0Classes", Culture);

        public static string _0Samples1Trained => ResourceManager.GetString("_0Samples1Trained", Culture);

        /// <summary>
        /// The lower-case start is kept in the key too; a getter whose string differed from the
        /// entry's name would get null.
        /// </summary>
        public static string moveTheMouseOverTheMarkingToGetDetailedInfoClick => ResourceManager.GetString("moveTheMouseOverTheMarkingToGetDetailedInfoClick", Culture);
    }
}
