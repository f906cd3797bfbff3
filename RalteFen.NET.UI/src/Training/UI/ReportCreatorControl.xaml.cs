/*
 * Writes one self-contained HTML report for a tool database. The report has a header with the
 * workspace, tool, logos, counts, filter and date, then an optional statistics section that
 * depends on the database kind, then one block per view group holding a JPEG image, a PNG overlay
 * and an image map. WPF visuals such as logos, graphs, the confusion matrix and overlays are built
 * on the application dispatcher and rasterized by VisualToFrame. FrameToBase64 then turns them
 * into data URIs, so the file needs no external images. The bound option properties (ImageWidth,
 * ShowFileNames, ShowStatistics, ShowLabels, Focused) are read during CreateReport and decide
 * image scaling, captions and grouping. CreateReport checks the cancellation token after each
 * written group and deletes the partial file when it is cancelled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.UI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using PluginResources.ReportCreator;
using BeldeVia.UI;
using BeldeVia.UI.ViewModels;

namespace BeldeVia.Training.UI
{
    using DrawingContext = BeldeVia.UI.ViewModels.DrawingContext;
    using Rect = System.Windows.Rect;
    using ReportResources = PluginResources.ReportCreator.Resources;
    using Size = System.Windows.Size;

    /// <summary>
    /// Interaction logic for ReportConfiguratorControl.xaml
    /// </summary>
    public partial class ReportCreatorControl
    {
        /// <summary>
        /// String form of ImageWidth for binding. Zero is shown as the localized Original text, and
        /// that exact text maps back to zero. Any other text goes through uint.Parse, so
        /// non-numeric input throws FormatException and negative or too large input throws
        /// OverflowException from the setter.
        /// </summary>
        public string ImageWidthString
        {
            get { return ImageWidth != 0 ? ImageWidth.ToString() : ReportResources.Original; }
            set { ImageWidth = (value == ReportResources.Original) ? 0 : uint.Parse(value); }
        }

        /// <summary>
        /// Target pixel width for every view image and overlay in the report. Zero keeps the native
        /// size: no width attribute is written, and the overlay scale stays 1 so map coordinates
        /// stay in native pixels.
        /// </summary>
        public uint ImageWidth { get; set; }
        /// <summary>
        /// When true, a caption with the group key is written under each view. When false, the key
        /// is written as the view div's title tooltip instead.
        /// </summary>
        public bool ShowFileNames { get; set; }
        /// <summary>
        /// Gates the call to AppendStatistics in CreateReport. The constructor does not set it, so
        /// it defaults to false.
        /// </summary>
        public bool ShowStatistics { get; set; }
        /// <summary>
        /// Copied into the single DrawingContext that every overlay in the report is drawn with.
        /// </summary>
        public bool ShowLabels { get; set; }
        /// <summary>
        /// When true, each view key is its own cropped view, sorted into training and test sets.
        /// When false, keys are grouped per sample and drawn on the full image with poses applied.
        /// </summary>
        public bool Focused { get; set; }

        /// <summary>
        /// Makes the control its own DataContext so bindings resolve against the option properties.
        /// Defaults are captions on, focused mode and 320 px wide images; statistics and labels are
        /// left at false.
        /// </summary>
        public ReportCreatorControl()
        {
            InitializeComponent();
            DataContext = this;

            ShowFileNames = true;
            Focused = true;
            ImageWidth = 320;
        }

        /// <summary>
        /// Rasterizes an element that may never have been on screen. Measure and Arrange run a
        /// manual layout pass so DesiredSize is valid, and the bitmap takes that desired size
        /// rather than the size argument, which is only the measure constraint. Must run on the UI
        /// thread, which is why every caller goes through Dispatcher.Invoke.
        /// </summary>
        private BitmapFrame VisualToFrame(FrameworkElement visual, Size size)
        {
            visual.Measure(size);
            visual.Arrange(new Rect(visual.DesiredSize));
            visual.UpdateLayout();

            // Desired width and height are truncated to int at 96 dpi, for example 300.7 becomes
            // 300. RenderTargetBitmap needs both to be at least one pixel, so an element that lays
            // out to zero size cannot be rendered here.
            var rtb = new RenderTargetBitmap((int) visual.DesiredSize.Width, (int) visual.DesiredSize.Height, 96, 96, PixelFormats.Default);
            rtb.Render(visual);

            var frame = BitmapFrame.Create(rtb);
            // Freezing makes the frame usable from other threads, which matters because callers
            // pass the returned frame to FrameToBase64 after Dispatcher.Invoke has returned.
            frame.Freeze();

            return frame;
        }

        /// <summary>
        /// Encodes a frame as PNG in memory and returns a data URI that can be used directly as an
        /// img src, keeping the report a single file. PNG keeps the alpha channel of the rendered
        /// overlays, so transparent parts let the photo underneath show through.
        /// </summary>
        private string FrameToBase64(BitmapFrame frame)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(frame);

            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                return "data:image/png;base64," + Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Converts an invariant-culture ratio string into a percentage without a percent sign.
        /// Empty input yields an empty cell; XmlElement.GetAttribute returns an empty string for a
        /// missing attribute, so absent metrics show as blanks. Output uses the current culture, so
        /// the decimal separator follows the user's locale. Non-numeric text throws
        /// FormatException.
        /// </summary>
        private string ToPercent(string str)
        {
            if (str == "") return "";

            var d = double.Parse(str, CultureInfo.InvariantCulture);
            // Ratios above 0.99 keep up to two decimals, so fine differences near 100 % stay
            // visible: 0.9987 becomes 99.87 and 1 becomes 100.0. Lower ratios get exactly one
            // decimal: 0.5 becomes 50.0 and 0.1234 becomes 12.3.
            return (d > 0.99) ? (100 * d).ToString("0.0#") : (100 * d).ToString("0.0");
        }

        /// <summary>
        /// Lays out a logo Viewbox against an unbounded constraint so its ActualWidth and
        /// ActualHeight give the content's natural aspect ratio. The logo lambdas in CreateReport
        /// divide by that ratio to pick a proportional render height. Must run on the UI thread.
        /// </summary>
        private void SizeViewboxToContent(Viewbox logo)
        {
            logo.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            logo.Arrange(new Rect(0, 0, logo.DesiredSize.Width, logo.DesiredSize.Height));
            logo.UpdateLayout();
        }

        /// <summary>
        /// Writes the "stats" div, whose content depends on which database interface matches. Red
        /// databases get distribution and ROC graph images plus a confusion table. Blue databases
        /// get a feature table and an optional model table. Green databases get a per-tag table and
        /// a confusion-matrix image. Any other kind gets only the optional processing time. The div
        /// is closed and followed by an hr at the end.
        /// </summary>
        private void AppendStatistics(HtmlTextWriter w, IToolDatabase database)
        {
            // Reads its own copy of the summary. Every number in this section comes from it, and
            // the XPath lookups below depend on its element and attribute layout.
            var xml = database.Summary();

            w.AddAttribute(HtmlTextWriterAttribute.Class, "stats");
            w.RenderBeginTag(HtmlTextWriterTag.Div);

            // The interface tests are checked in this order, so a database implementing more than
            // one of them gets only the first matching section.
            if (database is IRedDatabase)
            {
                // The views node feeds both graphs and all eight confusion-table cells. The .Value
                // lookups below need this node and each class attribute to be present.
                var stats = xml.SelectSingleNode("database_summary/all/views");        
                // The graphs are WPF controls, so they are created and rendered on the UI thread.
                // Invoke blocks until the callback finishes, so the writer calls made inside it
                // still land in document order before the table below.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                    w.AddStyleAttribute(HtmlTextWriterStyle.Display, "inline-block");
                    w.RenderBeginTag(HtmlTextWriterTag.Span);

                    w.RenderBeginTag(HtmlTextWriterTag.H3);
                    w.WriteLine(ReportResources.Distribution);
                    w.RenderEndTag();

                    // The graph is bound straight to the XmlNode, and the 300 by 300 constraint
                    // gives the measure bounds for the rendered image.
                    var graph = new RedScoreGraph {DataContext = stats};
                    w.AddAttribute(HtmlTextWriterAttribute.Src, FrameToBase64(VisualToFrame(graph, new Size(300, 300))));
                    w.RenderBeginTag(HtmlTextWriterTag.Img);
                    w.RenderEndTag();

                    w.RenderEndTag();

                    w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                    w.AddStyleAttribute(HtmlTextWriterStyle.Display, "inline-block");
                    w.RenderBeginTag(HtmlTextWriterTag.Span);

                    w.RenderBeginTag(HtmlTextWriterTag.H3);
                    w.WriteLine("ROC");
                    w.RenderEndTag();

                    var rocGraph = new RocGraph() { DataContext = stats };
                    w.AddAttribute(HtmlTextWriterAttribute.Src,
                        FrameToBase64(VisualToFrame(rocGraph, new Size(300, 300))));
                    w.RenderBeginTag(HtmlTextWriterTag.Img);
                    w.RenderEndTag();

                    w.RenderEndTag();
                }));

                // The table has two header rows: a blank pair of cells under Predicted, then Good,
                // Inter, Bad and Total. It has two data rows for actual good and actual bad, each
                // with three prediction counts and the class total.
                w.AddStyleAttribute(HtmlTextWriterStyle.BorderStyle, "none");
                w.RenderBeginTag(HtmlTextWriterTag.Table);

                // confusion matrix (accuracy statistics)
                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                // The blank cell spans the Actual label column and the class-name column, so
                // Predicted sits exactly over the three prediction columns.
                w.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.RenderEndTag();
                w.AddAttribute(HtmlTextWriterAttribute.Colspan, "3");
                w.AddStyleAttribute("border-bottom", "1px solid gray");
                w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Predicted);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                w.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.RenderEndTag();
                w.AddStyleAttribute(HtmlTextWriterStyle.Color, "Green");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Good);
                w.RenderEndTag();

                w.AddStyleAttribute(HtmlTextWriterStyle.Color, "Orange");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Inter);
                w.RenderEndTag();

                w.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Bad);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Total);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                // Actual spans both data rows. That is why the bad row below starts with its class
                // name and still lines up with the good row.
                w.AddAttribute(HtmlTextWriterAttribute.Rowspan, "2");
                w.AddStyleAttribute("border-right", "1px solid gray");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Actual);
                w.RenderEndTag();
                w.AddStyleAttribute(HtmlTextWriterStyle.Color, "Green");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Good);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                // Counts are copied verbatim from the summary attributes and are not encoded or
                // reformatted.
                w.Write(stats.SelectSingleNode("class[@id='good']/@pred_good").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='good']/@pred_inter").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='good']/@pred_bad").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='good']/@count").Value);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Tr);
                w.AddStyleAttribute(HtmlTextWriterStyle.Color, "Red");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(ReportResources.Bad);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='bad']/@pred_good").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='bad']/@pred_inter").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='bad']/@pred_bad").Value);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.Write(stats.SelectSingleNode("class[@id='bad']/@count").Value);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderEndTag();


                // Attributes queue up for the next RenderBeginTag, so this div gets none. The
                // class and onclick set next land on the paragraph.
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                w.AddAttribute(HtmlTextWriterAttribute.Class, "link");
                // toggle_div is defined in the report's script and toggles the element with id
                // div_howto. Each branch writes at most one such block, and AppendStatistics runs
                // once per report.
                w.AddAttribute(HtmlTextWriterAttribute.Onclick, "toggle_div(this);");
                w.RenderBeginTag(HtmlTextWriterTag.P);
                w.WriteLine(ReportResources.HowToReadTheGraphs);
                w.RenderEndTag();

                // The block starts hidden through the stylesheet's #div_howto rule. Clicking the
                // link paragraph flips it between inline and none.
                w.AddAttribute("id", "div_howto");
                w.RenderBeginTag(HtmlTextWriterTag.Div);

                w.RenderBeginTag(HtmlTextWriterTag.Span);
                w.RenderBeginTag(HtmlTextWriterTag.H4);
                w.Write(ReportResources.Distribution);
                w.RenderEndTag();
                w.WriteLine(ReportResources.ShowsTheNormalizedDistributionOfTheDeviationForBad);
                w.WriteLine(ReportResources.TheGreenLineRepresentsTheThresholdBelowWhichAPiece);
                w.WriteLine(ReportResources.InBetweenThoseLinesIsAGreyZoneInWhichThePieces);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Span);
                w.RenderBeginTag(HtmlTextWriterTag.H4);
                w.Write(ReportResources.ROCReceiverOperatingCharacteristic);
                w.RenderEndTag();
                w.WriteLine(ReportResources.ShowsTheSeparationOfTheClassesForAllPossible);
                w.WriteLine(ReportResources.The);
                w.RenderBeginTag(HtmlTextWriterTag.B);
                w.WriteLine(ReportResources.AUC);
                w.RenderEndTag();
                w.WriteLine(ReportResources.AreaUnderCurveValueSummariesThisCurveWhereasThe);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderEndTag();
            }
            else if (database is IBlueDatabase)
            {
                // Features Table
                w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                w.AddStyleAttribute(HtmlTextWriterStyle.Display, "inline-block");
                w.RenderBeginTag(HtmlTextWriterTag.Span);

                w.RenderBeginTag(HtmlTextWriterTag.H3);
                w.WriteLine(ReportResources.Features);
                w.RenderEndTag();

                // Blue branch feature table, wrapped in an inline-block span like the graphs, so
                // it can sit beside the models table.
                w.RenderBeginTag(HtmlTextWriterTag.Table);

                // Table header row
                w.RenderBeginTag(HtmlTextWriterTag.Thead);
                w.RenderBeginTag(HtmlTextWriterTag.Tr);

                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Feature);
                w.RenderEndTag();

                // Header tooltips come from the application's resource strings. The matching text
                // is reused nowhere else in this branch.
                w.AddAttribute("title", Properties.Resources.DBOverview_BlueFoundTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Found);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_BlueTrainTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Train);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_BlueRecallTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Recall);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_BluePrecisionTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Prec);
                w.RenderEndTag();
                w.RenderEndTag();
                w.RenderEndTag();

                // Table rows
                w.RenderBeginTag(HtmlTextWriterTag.Tbody);
                // One row per feature element found anywhere in the summary. Names are
                // HTML-encoded because they are free text, while numeric attributes are written
                // raw. The train cell joins trained and labeled counts, for example 8 and 10 give
                // "8/10".
                foreach (XmlElement node in xml.SelectNodes("//feature_metrics/feature").Cast<XmlElement>())
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);

                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.WriteEncodedText(node.GetAttribute("name"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(node.GetAttribute("found"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(node.GetAttribute("trained") + "/" + node.GetAttribute("labeled"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("precision")));
                    w.RenderEndTag();

                    w.RenderEndTag();
                }
                w.RenderEndTag();

                // Table summary
                w.RenderBeginTag(HtmlTextWriterTag.Tfoot);

                // The total and average rows are written only when their elements exist. Each
                // starts with a blank cell under the Feature column. The average row also blanks
                // Found and Train because only ratios are averaged.
                var totalNode = xml.SelectSingleNode("//feature_metrics/total") as XmlElement;
                if (totalNode != null)
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(totalNode.GetAttribute("found"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(totalNode.GetAttribute("trained") + "/" + totalNode.GetAttribute("labeled"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("precision")));
                    w.RenderEndTag();
                    w.RenderEndTag();
                }

                var avgNode = xml.SelectSingleNode("//feature_metrics/avg") as XmlElement;
                if (avgNode != null)
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(avgNode == null ? "" : ToPercent(avgNode.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(avgNode == null ? "" : ToPercent(avgNode.GetAttribute("precision")));
                    w.RenderEndTag();
                    w.RenderEndTag();
                }

                w.RenderEndTag();

                w.RenderEndTag();
                w.RenderEndTag();

                // The models table is added only when the summary contains a match_metrics
                // element.
                if (xml.SelectSingleNode("//match_metrics") != null)
                {
                    // Matching Table
                    w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                    w.AddStyleAttribute(HtmlTextWriterStyle.Display, "inline-block");
                    w.RenderBeginTag(HtmlTextWriterTag.Span);

                    w.RenderBeginTag(HtmlTextWriterTag.H3);
                    w.WriteLine(ReportResources.Models);
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Table);

                    // Table header row
                    w.RenderBeginTag(HtmlTextWriterTag.Thead);
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);

                    w.AddAttribute("title", ReportResources.NameOfTheModel);
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.Write(ReportResources.Model);
                    w.RenderEndTag();

                    w.AddAttribute("title", Properties.Resources.DBOverview_ModelFoundTooltip);
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.Write(ReportResources.Found);
                    w.RenderEndTag();

                    w.AddAttribute("title", Properties.Resources.DBOverview_ModelTrainTooltip);
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.Write(ReportResources.Train);
                    w.RenderEndTag();

                    w.AddAttribute("title", Properties.Resources.DBOverview_ModelRecallTooltip);
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.Write(ReportResources.Recall);
                    w.RenderEndTag();

                    w.AddAttribute("title", Properties.Resources.DBOverview_ModelPrecisionTooltip);
                    w.RenderBeginTag(HtmlTextWriterTag.Th);
                    w.Write(ReportResources.Prec);
                    w.RenderEndTag();
                    w.RenderEndTag();
                    w.RenderEndTag();

                    // Table rows
                    foreach (XmlElement node in xml.SelectNodes("//match_metrics/match").Cast<XmlElement>())
                    {
                        // Each match gets the same five cells as a feature row: encoded name,
                        // found count, trained/labeled pair, and recall and precision as
                        // percentages.
                        w.RenderBeginTag(HtmlTextWriterTag.Tr);

                        w.RenderBeginTag(HtmlTextWriterTag.Td);
                        w.WriteEncodedText(node.GetAttribute("name"));
                        w.RenderEndTag();
                        w.RenderBeginTag(HtmlTextWriterTag.Td);
                        w.Write(node.GetAttribute("found"));
                        w.RenderEndTag();
                        w.RenderBeginTag(HtmlTextWriterTag.Td);
                        w.Write(node.GetAttribute("trained") + "/" + node.GetAttribute("labeled"));
                        w.RenderEndTag();
                        w.RenderBeginTag(HtmlTextWriterTag.Td);
                        w.Write(ToPercent(node.GetAttribute("recall")));
                        w.RenderEndTag();
                        w.RenderBeginTag(HtmlTextWriterTag.Td);
                        w.Write(ToPercent(node.GetAttribute("precision")));
                        w.RenderEndTag();

                        w.RenderEndTag();
                    }

                    w.RenderEndTag();

                    w.RenderEndTag();
                }
            }
            else if (database is IGreenDatabase)
            {
                // The green branch table has seven columns, adding the not-classified ratio and
                // the F-score to the columns the blue branch uses.
                w.RenderBeginTag(HtmlTextWriterTag.Table);

                // Table header row
                w.RenderBeginTag(HtmlTextWriterTag.Thead);
                w.RenderBeginTag(HtmlTextWriterTag.Tr);

                w.AddAttribute("title", ReportResources.TagOfTheClass);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Tag);
                w.RenderEndTag();

                w.AddAttribute("title", ReportResources.TotalNumberOfImagesCalssifiedWithThisTag);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Found);
                w.RenderEndTag();

                w.AddAttribute("title", ReportResources.NumberOfImagesTrainedTotalNumberOfImagesHaving);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Train);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_GreenNcTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write("n/c");
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_GreenRecallTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Recall);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_GreenPrecisionTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Prec);
                w.RenderEndTag();

                w.AddAttribute("title", Properties.Resources.DBOverview_GreenFScoreTooltip);
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.FScore);
                w.RenderEndTag();
                w.RenderEndTag();
                w.RenderEndTag();

                // The tag count is taken once before the loop. The footer shows it as the class
                // count, and it sizes the confusion-matrix image below.
                var countTags = xml.SelectNodes("//tags/tag").Count;

                // Table rows
                w.RenderBeginTag(HtmlTextWriterTag.Tbody);
                foreach (XmlElement node in xml.SelectNodes("//tags/tag").Cast<XmlElement>())
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);

                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.WriteEncodedText(node.GetAttribute("name"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(node.GetAttribute("found"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(node.GetAttribute("trained") + "/" + node.GetAttribute("labeled"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("not_classified")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("precision")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(node.GetAttribute("f-score")));
                    w.RenderEndTag();

                    w.RenderEndTag();
                }
                w.RenderEndTag();

                // Table summary
                w.RenderBeginTag(HtmlTextWriterTag.Tfoot);

                // Unlike the blue branch, the total row is written without a presence check, so
                // this branch expects a tags/total element in the summary.
                var totalNode = xml.SelectSingleNode("//tags/total") as XmlElement;
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(totalNode.GetAttribute("found"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(totalNode.GetAttribute("trained") + "/" + totalNode.GetAttribute("labeled"));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("not_classified")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("precision")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(totalNode.GetAttribute("f-score")));
                    w.RenderEndTag();
                    w.RenderEndTag();
                }

                // The average row is always written because its first cell carries the class
                // count, for example 5 tags fill the _0Classes format with 5. A missing avg
                // element passes "" to ToPercent, which leaves those cells blank.
                var avgNode = xml.SelectSingleNode("//tags/avg") as XmlElement;
                {
                    w.RenderBeginTag(HtmlTextWriterTag.Tr);
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(string.Format(ReportResources._0Classes, countTags));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(avgNode == null ? "" : avgNode.GetAttribute("not_classified")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(avgNode == null ? "" : avgNode.GetAttribute("recall")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(avgNode == null ? "" : avgNode.GetAttribute("precision")));
                    w.RenderEndTag();
                    w.RenderBeginTag(HtmlTextWriterTag.Td);
                    w.Write(ToPercent(avgNode == null ? "" : avgNode.GetAttribute("f-score")));
                    w.RenderEndTag();
                    w.RenderEndTag();
                }

                w.RenderEndTag();

                w.RenderEndTag();

                // Confusion matrix
                {
                    // Invoke returns the callback's value, so the frozen frame, or null when there
                    // is nothing to show, comes back to this thread.
                    var matrix = Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Width grows with the square root of the tag count and is clamped to
                        // 300–400. For 4 tags, 2 × 70 = 140 is raised to 300. For 25 tags the
                        // width is 350. For 49 tags, 490 is capped at 400.
                        var width = Math.Min(Math.Max(300, Math.Sqrt(countTags) * 70), 400);

                        // The matrix control binds to the whole summary document, not a sub-node.
                        // The Viewbox with a fixed width scales it to the computed size.
                        var conf = new ConfusionMatrix {DataContext = xml};
                        var box = new Viewbox {Child = conf, Width = width, VerticalAlignment = VerticalAlignment.Top};

                        // When the control is not visible, no img is written, but the help block
                        // below is still written.
                        if (conf.Visibility != Visibility.Visible)
                        {
                            // no predictions available
                            return null;
                        }

                        return VisualToFrame(box, new Size(width, width));
                    });
                    if (matrix != null)
                    {
                        w.AddAttribute(HtmlTextWriterAttribute.Src, FrameToBase64(matrix));
                        w.RenderBeginTag(HtmlTextWriterTag.Img);
                        w.RenderEndTag();
                    }
                    // The same collapsible help pattern as the red branch: the link paragraph
                    // toggles the single div_howto block.
                    w.RenderBeginTag(HtmlTextWriterTag.Div);
                    w.AddAttribute(HtmlTextWriterAttribute.Class, "link");
                    w.AddAttribute(HtmlTextWriterAttribute.Onclick, "toggle_div(this);");
                    w.RenderBeginTag(HtmlTextWriterTag.P);
                    w.WriteLine(ReportResources.HowToReadTheStatistics);
                    w.RenderEndTag();

                    w.AddAttribute("id", "div_howto");
                    w.RenderBeginTag(HtmlTextWriterTag.Div);

                    w.RenderBeginTag(HtmlTextWriterTag.Span);
                    w.WriteLine(ReportResources.TheTableShowsTheClassificationMetricsOverThe);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.WriteLine(ReportResources.Untrained);
                    w.RenderEndTag();

                    w.WriteLine(ReportResources.Views);

                    // Each metric explanation is its own single-item list. Most reuse the header
                    // tooltip resources, so the table tooltips and the help text stay identical.
                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write(ReportResources.Found__2);
                    w.RenderEndTag();
                    w.Write(ReportResources.TotalNumberOfViewsClassifiedAsTheCorrespondingTag);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write(ReportResources.Train__2);
                    w.RenderEndTag();
                    w.Write(ReportResources.NumberOfViewsTrainedTotalNumberOfViewsLabeled);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write("n/c ");
                    w.RenderEndTag();
                    w.Write(Properties.Resources.DBOverview_GreenNcTooltip);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write(ReportResources.Recall__2);
                    w.RenderEndTag();
                    w.Write(Properties.Resources.DBOverview_GreenRecallTooltip);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write(ReportResources.Precision);
                    w.RenderEndTag();
                    w.Write(Properties.Resources.DBOverview_GreenPrecisionTooltip);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Ul);
                    w.RenderBeginTag(HtmlTextWriterTag.Li);
                    w.RenderBeginTag(HtmlTextWriterTag.B);
                    w.Write(ReportResources.FScore__2);
                    w.RenderEndTag();
                    w.Write(Properties.Resources.DBOverview_GreenFScoreTooltip);
                    w.RenderEndTag();
                    w.RenderEndTag();

                    w.RenderBeginTag(HtmlTextWriterTag.Br);
                    w.Write(ReportResources.TheConfusionMatrixIllustratesTheSeparationBetween);
                    w.Write(ReportResources.TheRightmostColumnShowsifAnyTheNotClassified);
                    w.RenderEndTag();
                    w.RenderEndTag();
                    w.RenderEndTag();
                }
            }

            // Processing time is written for every database kind when the element exists. The avg
            // and std attributes are parsed in invariant culture and scaled by 1000 for the format
            // string, for example 0.0125 becomes 12.5.
            var xmlElement = xml.SelectSingleNode("//processing_time") as XmlElement;
            if (xmlElement != null)
            {
                w.AddAttribute(HtmlTextWriterAttribute.Style, "display:inline-block;");
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                w.Write(ReportResources.ProcessingTime0010Msec, 1000*double.Parse(xmlElement.GetAttribute("avg"), CultureInfo.InvariantCulture), 1000*double.Parse(xmlElement.GetAttribute("std"), CultureInfo.InvariantCulture));
                w.RenderEndTag();
            }

            // Closes the stats div opened at the top of the method. The horizontal rule separates
            // the statistics from the view gallery that follows.
            w.RenderEndTag();
            w.RenderBeginTag(HtmlTextWriterTag.Hr);
            w.RenderEndTag();
        }

        /// <summary>
        /// Creates or overwrites FileName with the full report. WPF work is passed through
        /// Application.Current.Dispatcher.Invoke, while summary reads, image loading and encoding
        /// happen on the calling thread; Invoke runs inline when called from the UI thread.
        /// Progress and cancellation are per written view group.
        /// </summary>
        internal void CreateReport(string FileName, IToolDatabase database, Filter filter, String displayChannelFormat, CancellationToken token, BeldeVia.UI.ProgressControl progressControl = null)
        {

            // The progress control is optional, and every later progress update is null-checked.
            if(progressControl != null)
                progressControl.Description = ReportResources.CreatingReport;  

            // Counts written view groups across every appendMarkings call, so in focused mode the
            // test set continues numbering after the training set.
            var counter = 0;

            try
            {
            // The StreamWriter's default encoding is UTF-8, which matches the charset declared in
            // the head.
            using (var file = new StreamWriter(FileName))
            using (var w = new HtmlTextWriter(file))
            {
                // Resolves the tool-specific logo resource by lowercasing the first letter of the
                // tool type and appending "Logo", for example a type printing as "Alpha" looks up
                // "alphaLogo". FindResource throws if the key is missing. The logo is rendered 150
                // wide with proportional height, so a 200×100 logo becomes 150×75.
                Func<BitmapFrame> raltefenLogo = () =>
                {
                    var toolLogoStr = database.Tool.Type + "Logo";
                    var logo = (Viewbox)FindResource(char.ToLower(toolLogoStr[0]) + toolLogoStr.Substring(1));
                    SizeViewboxToContent(logo);
                    return VisualToFrame(logo, new Size(150, 150 * logo.ActualHeight / logo.ActualWidth));
                };

                // Renders a fixed logo resource 300 wide with proportional height. The
                // stylesheet's logo classes fix the displayed heights, so these widths only set
                // the bitmap resolution.
                Func<BitmapFrame> cognexLogo = () =>
                {
                    var logo = (Viewbox)FindResource("raltefenLogoWhite");
                    SizeViewboxToContent(logo);
                    return VisualToFrame(logo, new Size(300, 300 * logo.ActualHeight / logo.ActualWidth));
                };

                // Read once for the header counts; AppendStatistics fetches its own copy.
                var xml = database.Summary();

                // HtmlTextWriter keeps a tag stack, so every RenderBeginTag must be matched by a
                // RenderEndTag in order. The last three closes in the method end lower_div, body
                // and html.
                w.RenderBeginTag(HtmlTextWriterTag.Html);

                w.RenderBeginTag(HtmlTextWriterTag.Head);
                // Written raw because RenderBeginTag has no shorthand for this meta tag.
                w.Write("<meta http-equiv='Content-Type' content='text/html; charset=utf-8'/>\n");

                w.RenderBeginTag(HtmlTextWriterTag.Style);
                w.WriteLine("* { font-family:sans-serif; }");
                w.WriteLine("body { margin:0px; padding:0px; }");
                w.WriteLine("#upper_div { margin:0px; padding:.5em; color:white; background-color:#222; border-bottom:1px solid gray; }");
                w.WriteLine("#upper_div table { width:100%; color:white; }");
                w.WriteLine(".tool_logo  { height:2em; }");
                w.WriteLine(".raltefen_logo  { height:3em; }");
                w.WriteLine("#lower_div { margin:0px; padding:.5em; }");
                w.WriteLine("#lower_div table { border:1px solid gray; border-collapse:collapse; display:inline-block; vertical-align:top; margin-right:1em;}");
                w.WriteLine("#lower_div thead, #lower_div tfoot { background-color:WhiteSmoke; }");
                w.WriteLine("#lower_div table td, #lower_div table th { text-align:right; min-width:4em; padding: 0 3 0 3;}");
                w.WriteLine("div.stats img { margin-right:1em; }");
                w.WriteLine("div.view { position:relative; margin: 1px; display: inline-block; }");
                // The second img in a view div is the overlay. Absolute positioning at 0,0 stacks
                // it on the JPEG, which only lines up because both are written at the same width.
                w.WriteLine("div.view img:nth-of-type(2) { position:absolute; left: 0px; top: 0px; }");
                w.WriteLine("div.view span { font-size: 0.8em; font-style: italic; word-wrap: break-word; }");
                w.WriteLine("#filter_div { font-size: 0.8em; font-style: italic; word-wrap: break-word; }");
                w.WriteLine("#div_howto {display:none;}");
                w.WriteLine("p.link { font-size: 0.8em; font-style: italic; cursor: pointer;}");
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Script);
                w.WriteLine("function toggle_show(div)");
                w.WriteLine("{");
                // Index 1 is the overlay because appendMarkings always writes the JPEG first
                // inside each view div.
                w.WriteLine("   var img = div.getElementsByTagName('img')[1];");
                w.WriteLine("   img.style.display = img.style.display != 'none' ? 'none' : 'inline';");
                w.WriteLine("}");
                w.WriteLine("function toggle_div(sender)");
                w.WriteLine("{");
                w.WriteLine("var div = document.getElementById('div_howto');");
                w.WriteLine("div.style.display = div.style.display != 'inline' ? 'inline' : 'none';");
                w.WriteLine("}");
                w.RenderEndTag();

                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Body);

                // The header table has two rows. The first holds the workspace name, the tool name
                // with its logo, and a second logo spanning both rows. The second holds the counts
                // with an optional filter note, then the date.
                w.AddAttribute(HtmlTextWriterAttribute.Id, "upper_div");
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                w.RenderBeginTag(HtmlTextWriterTag.Table);

                w.RenderBeginTag(HtmlTextWriterTag.Tr);

                w.RenderBeginTag(HtmlTextWriterTag.Th);
                // Workspace and tool names are HTML-encoded; resource strings in the header are
                // written raw.
                w.WriteEncodedText(database.Stream.Workspace.DisplayName);
                w.RenderEndTag();

                // Tool name
                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Tool);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                w.WriteEncodedText(database.Tool.Name + " ");
                w.AddAttribute("class", "tool_logo");
                // The dispatcher renders the frozen frame, and the PNG encoding then happens back
                // on the calling thread.
                w.AddAttribute(HtmlTextWriterAttribute.Src, FrameToBase64(Application.Current.Dispatcher.Invoke(raltefenLogo)));
                w.AddStyleAttribute(HtmlTextWriterStyle.VerticalAlign, "middle");
                w.RenderBeginTag(HtmlTextWriterTag.Img);
                w.RenderEndTag();
                w.RenderEndTag();

                // Raltefen logo
                w.AddAttribute(HtmlTextWriterAttribute.Rowspan, "2");
                w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "right");
                w.RenderBeginTag(HtmlTextWriterTag.Td);                
                w.AddAttribute("class", "raltefen_logo");
                w.AddAttribute(HtmlTextWriterAttribute.Src, FrameToBase64(Application.Current.Dispatcher.Invoke(cognexLogo)));
                w.RenderBeginTag(HtmlTextWriterTag.Img);
                w.RenderEndTag();
                w.RenderEndTag();

                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Tr);

                // number of samples, filter and date
                w.AddStyleAttribute(HtmlTextWriterStyle.TextAlign, "center");
                w.RenderBeginTag(HtmlTextWriterTag.Td);
                // Both count attributes must exist, since Value is read without a null check. They
                // are inserted as raw strings.
                w.Write(ReportResources._0Samples1Trained, xml.SelectSingleNode("//counts/@views").Value, xml.SelectSingleNode("//counts/@trained").Value);

                // View keys in the filter's order (no filter lists as an empty one does); their
                // count sets the progress length, one step per written view group.
                var listed = filter ?? new Filter();
                var keys = database.List(listed.Value, listed.SortCriteria, listed.Ascending);
                if (progressControl != null)
                {
                    progressControl.TargetLength = keys.Count;
                    progressControl.ScalingFactor = 1;
                    progressControl.Unit = ("views");
                }
                
                // The filter note appears only for a non-empty filter. Its text is HTML-encoded
                // before formatting, and the count is the number of keys the filtered List call
                // returned.
                if (filter != null && filter.Value != "")
                {
                    w.WriteBreak();
                    w.AddAttribute(HtmlTextWriterAttribute.Id, "filter_div");
                    w.RenderBeginTag("span");
                    w.Write(string.Format(ReportResources.Showing0ViewsAccordingToFilter1, keys.Count, WebUtility.HtmlEncode(filter.Value)));
                    w.RenderEndTag();
                }

                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Th);
                w.Write(ReportResources.Date);
                w.RenderEndTag();

                w.RenderBeginTag(HtmlTextWriterTag.Td);
                // Uses the current culture's short date format at the time of writing.
                w.Write(DateTime.Now.ToShortDateString());
                w.RenderEndTag();

                w.RenderEndTag();

                w.RenderEndTag();
                w.RenderEndTag();

                // lower_div holds the statistics and then the gallery. Its stylesheet rules give
                // the tables borders and right-aligned cells.
                w.AddAttribute(HtmlTextWriterAttribute.Id, "lower_div");
                w.RenderBeginTag(HtmlTextWriterTag.Div);

                if (ShowStatistics)
                    AppendStatistics(w, database);

                w.AddAttribute(HtmlTextWriterAttribute.Style, "color:gray; font-size:0.8em; margin-bottom:0.5em; text-align:right");
                w.RenderBeginTag(HtmlTextWriterTag.Div);
                w.Write(ReportResources.moveTheMouseOverTheMarkingToGetDetailedInfoClick);
                w.RenderEndTag();

                // One context is shared by every overlay, so ShowLabels applies uniformly across
                // the report.
                var drawingContext = new DrawingContext { ShowLabels = ShowLabels };

                // Writes one view div per group. The group's first key chooses the image, marking
                // and view. Each div gets a JPEG, then an overlay PNG with an image map for keys
                // that have an index, then an optional caption. After each group it updates
                // progress and checks for cancellation.
                Action<IEnumerable<IGrouping<string, ViewKey>>> appendMarkings = (groups) =>
                {
                    foreach (var group in groups)
                    {
                        w.AddAttribute(HtmlTextWriterAttribute.Class, "view");
                        w.AddAttribute(HtmlTextWriterAttribute.Onclick, "toggle_show(this);");

                        // With captions off, the key is still available as a hover tooltip on the
                        // whole view div.
                        if (!ShowFileNames)
                            w.AddAttribute(HtmlTextWriterAttribute.Title, group.Key);

                        w.RenderBeginTag(HtmlTextWriterTag.Div);

                        // Photos use JPEG at quality 70 to keep the report small, while overlays
                        // use PNG so transparency survives.
                        var encoder = new JpegBitmapEncoder { QualityLevel = 70 };
                        // Focused mode passes the key itself. Otherwise a ViewKey built from the
                        // first key with index -1 is passed, matching the non-focused overlay,
                        // which is sized to the full image. The image is requested at ImageWidth,
                        // with 0 passed through.
                        using (var image = database.GetViewImage(Focused ? group.First() : new ViewKey(group.First(), -1), displayChannelFormat, ImageWidth))
                            encoder.Frames.Add(BitmapFrame.Create(image.BitmapSource()));
                        using (var stream = new MemoryStream())
                        {
                            encoder.Save(stream);
                            w.AddAttribute(HtmlTextWriterAttribute.Src, "data:image/jpeg;base64," + Convert.ToBase64String(stream.ToArray()));

                            // The width attribute pins the displayed width to ImageWidth, matching
                            // the overlay scaled below so the two stacked images align.
                            if (ImageWidth > 0)
                            {
                                w.AddAttribute(HtmlTextWriterAttribute.Width, ImageWidth.ToString());
                            }
                            w.AddAttribute(HtmlTextWriterAttribute.Style, "image-rendering:pixelated;");
                            w.RenderBeginTag(HtmlTextWriterTag.Img);
                            w.RenderEndTag();
                        }

                        var marking = database.GetMarking(group.First());
                        IView view = null;

                        // Only keys with a non-negative index have a view to draw. Others get only
                        // the JPEG and the caption, and view stays null, so no trained marker is
                        // written.
                        if (group.First().Index >= 0)
                        {   
                            view = marking.Views[group.First().Index];

                            double scale = 1;
                            // Native size of what is shown: the view's size when focused,
                            // otherwise the full image dimensions from the marking.
                            var size = Focused ? view.Size.wpf() : new Size(marking.ImageInfo.Width, marking.ImageInfo.Height);
                            var frame = Application.Current.Dispatcher.Invoke(() =>
                            {
                                // In non-focused mode, the predicate draws only those views of the
                                // marking whose index belongs to a key in this group.
                                ContentControl control = Focused ? view.OverlayDrawing(drawingContext) : marking.OverlayDrawing(drawingContext, (v, index) => group.Any(k => k.Index == index));
                                // The grid clips the overlay to its own width and height, so
                                // drawings past the edge cannot enlarge the rendered bitmap.
                                var canvas = new Grid { Width = control.Width, Height = control.Height, ClipToBounds = true };
                                canvas.Children.Add(control);

                                // scale is a captured local, so the value set here is what
                                // createMap uses below; Invoke blocks until it is assigned. For
                                // example, a 640 px wide view with ImageWidth 320 gives scale 0.5
                                // and a size of 320 × half the height. With ImageWidth 0, scale
                                // stays 1.
                                if (ImageWidth > 0)
                                {
                                    scale = ImageWidth / size.Width;
                                    size = new Size(ImageWidth, scale * size.Height);
                                }
                                // The Viewbox stretches the canvas to the measure size, so the
                                // overlay matches the JPEG's displayed size pixel for pixel.
                                return VisualToFrame(new Viewbox {Child = canvas}, size);
                            });
                            w.AddAttribute(HtmlTextWriterAttribute.Src, FrameToBase64(frame));
                            // usemap refers by "#name" to the map written next, which is named by
                            // the group key.
                            w.AddAttribute(HtmlTextWriterAttribute.Usemap, "#" + group.Key);
                            w.RenderBeginTag(HtmlTextWriterTag.Img);
                            w.AddAttribute(HtmlTextWriterAttribute.Name, group.Key);
                            w.RenderBeginTag(HtmlTextWriterTag.Map);

                            Action<IView> createMap = (v) =>
                            {
                                // Focused overlays are drawn in view coordinates, so the identity
                                // is used. Otherwise the view's pose places it on the full image.
                                // Matrix is a struct, so scaling this copy leaves v.Pose
                                // unchanged. Scaling by the bitmap factor keeps the hotspots over
                                // the drawn marks.
                                var pose = Focused ? Matrix.Identity : v.Pose;
                                pose.Scale(scale, scale);

                                if (v is IRedView)
                                {
                                    foreach (var r in (v as IRedView).Regions)
                                    {
                                        var coords = new StringBuilder();

                                        foreach (var p in r.Outer)
                                        {
                                            // With the invariant culture, a Point formats as X,Y
                                            // with each part rounded, so (12.4, 7.6) appends
                                            // "12,8,". The trailing comma is part of the string.
                                            coords.AppendFormat(CultureInfo.InvariantCulture, "{0:0},", pose.Transform(p));
                                        }

                                        w.AddAttribute(HtmlTextWriterAttribute.Shape, "poly");
                                        w.AddAttribute(HtmlTextWriterAttribute.Coords, coords.ToString());
                                        w.AddAttribute(HtmlTextWriterAttribute.Title,
                                            string.Format(ReportResources.Region0Score10Area20Center, r.Name, r.Score, r.Area, r.Center));
                                        w.RenderBeginTag(HtmlTextWriterTag.Area);
                                        w.RenderEndTag();
                                    }
                                }
                                else if (v is IBlueView)
                                {
                                    var blue = v as IBlueView;

                                    foreach (var f in blue.Features)
                                    {
                                        w.AddAttribute(HtmlTextWriterAttribute.Shape, "circle");
                                        // A circle area needs the center and radius. The radius is
                                        // half the scaled feature width, so width 20 at scale 0.5
                                        // gives 5. In the title, the score is shown ×100 and the
                                        // angle in degrees, so π/2 becomes 90.
                                        w.AddAttribute(HtmlTextWriterAttribute.Coords, string.Format("{0:0},{1:0}", pose.Transform(f.Position), scale * f.Size.Width / 2));
                                        w.AddAttribute(HtmlTextWriterAttribute.Title, string.Format(ReportResources.Feature0Score10Position20Angle, f.Name, f.Score * 100, f.Position, f.Angle * 180 / Math.PI, f.Size.Width, f.Size.Height));
                                        w.RenderBeginTag(HtmlTextWriterTag.Area);
                                        w.RenderEndTag();
                                    }

                                    foreach (var m in blue.Matches)
                                    {
                                        w.AddAttribute(HtmlTextWriterAttribute.Shape, "poly");

                                        var coords = new StringBuilder();
                                        foreach (var f in m.Features)
                                        {
                                            // The polygon follows the positions of the match's
                                            // features in their stored order.
                                            coords.AppendFormat("{0:0},", pose.Transform(f.Position));
                                        }
                                        w.AddAttribute(HtmlTextWriterAttribute.Coords, coords.ToString());

                                        // Node matches supply their full pose. Read matches supply
                                        // only their position. Other matches get neutral values
                                        // (orientation 0, scale 1, origin, aspect 1, shear 0), so
                                        // one format string covers every match type.
                                        if (m is INodeModelMatch)
                                            w.AddAttribute(HtmlTextWriterAttribute.Title, string.Format(ReportResources.Match0Score10Orientation, m.ModelName, m.Score * 100, (m as INodeModelMatch).Orientation * 180 / Math.PI, (m as INodeModelMatch).Scale, (m as INodeModelMatch).Position, (m as INodeModelMatch).AspectRatio, (m as INodeModelMatch).Shear));
                                        else if (m is IReadModelMatch)
                                            w.AddAttribute(HtmlTextWriterAttribute.Title, string.Format(ReportResources.Match0Score10Orientation, m.ModelName, m.Score * 100, 0.0, 1.0, (m as IReadModelMatch).Position, 1.0, 0.0));
                                        else
                                            w.AddAttribute(HtmlTextWriterAttribute.Title, string.Format(ReportResources.Match0Score10Orientation, m.ModelName, m.Score * 100, 0.0, 1.0, new Point(0,0), 1.0, 0.0));


                                        w.RenderBeginTag(HtmlTextWriterTag.Area);
                                        w.RenderEndTag();
                                    }
                                }
                            };

                            // Focused mode maps only the shown view; otherwise map areas are
                            // written for each view of the marking.
                            if (Focused)
                            {
                                createMap(view);
                            }
                            else
                            {
                                foreach (var v in marking.Views)
                                {
                                    createMap(v);
                                }
                            }
                            // Closes the map, then the img tag opened before it.
                            w.RenderEndTag();
                            w.RenderEndTag();
                        }

                        if (ShowFileNames)
                        {
                            w.WriteBreak();
                            w.RenderBeginTag(HtmlTextWriterTag.Span);
                            w.WriteEncodedText(group.Key);

                            // The trained marker depends only on the group's first view being an
                            // ILabeledView with Train set.
                            if (view != null && view is ILabeledView && (view as ILabeledView).Train)
                                w.Write(ReportResources.Trained);

                            w.RenderEndTag();
                        }

                        w.RenderEndTag();


                        // Progress is advanced before the cancellation check, so it reflects the
                        // group just finished.
                        if (progressControl != null)
                            progressControl.Position = ++counter;

                        // Cancelling throws out of the using blocks, which dispose the writer, and
                        // ends in the catch at the bottom.
                        token.ThrowIfCancellationRequested();
                    }
                };

                // Focused mode splits keys that have an index into training and test sets by the
                // view's Train flag. Each set gets a heading with its count. Keys with a negative
                // index appear in neither set.
                if (Focused)
                {
                    var train = new List<ViewKey>();
                    var test = new List<ViewKey>();

                    // sort out trained views
                    foreach (var k in keys.Where(k => k.Index >= 0))
                    {
                        // Each marking is loaded here for the split and loaded again in
                        // appendMarkings when its group is written.
                        var view = database.GetMarking(k).Views[k.Index];
                        if (view != null && view is ILabeledView && (view as ILabeledView).Train)
                        {
                            train.Add(k);
                        }
                        else
                        {
                            test.Add(k);
                        }                        

                    }
                    w.RenderBeginTag("H2");
                    w.Write(ReportResources.TrainingSet0Views, train.Count());
                    w.RenderEndTag();
                    // Groups by the key's string, so each group normally holds a single key; keys
                    // whose strings are equal share a group.
                    var groups = train.GroupBy(k => k.ToString());
                    appendMarkings(groups);

                    w.RenderBeginTag("H2");
                    w.Write(ReportResources.TestSet0Views, test.Count());
                    w.RenderEndTag();
                    groups = test.GroupBy(k => k.ToString());
                    appendMarkings(groups);
                }
                else
                {
                    // All views of one sample form one group, so they share one full image and one
                    // overlay, with every key of the group drawn.
                    var groups = keys.GroupBy(k => k.SampleName);
                    appendMarkings(groups);
                }

                // Closes lower_div; the next two close body and html.
                w.RenderEndTag();

                w.RenderEndTag();
                w.RenderEndTag();
            }
            }
            catch (OperationCanceledException e)
            {
                // The catch sits outside the using blocks, so the writer is already disposed and
                // the file closed when it is deleted. Only cancellation is caught here; any other
                // exception propagates and leaves whatever was written.
                File.Delete(FileName);
            }
        }
    }
}
