/*
 * Draws charts of a tool database's XML summary, which each graph takes as its data context. The
 * abstract base fixes a 300 by 300 size, redraws when the data context changes, and gives the
 * three graphs a shared number reader and text drawer. Each graph reads its own nodes by XPath in
 * OnRender and scales bars, points or cell shades to the drawing size, using a floor of 1 wherever
 * it divides.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// A graph drawn from the database summary node it has as data context.
    /// </summary>
    public abstract class SummaryGraph : FrameworkElement
    {
        protected static readonly Typeface Font = new Typeface("Segoe UI");

        protected SummaryGraph()
        {
            Width = Height = 300;
            // OnRender reads the summary itself, so a new data context shows only once the visual
            // is invalidated here.
            DataContextChanged += (o, a) => InvalidateVisual();
        }

        protected XmlNode Summary => DataContext as XmlNode;

        protected static double Number(XmlNode node, string xpath)
        {
            // A missing node, a null node or text that is not an invariant-culture number all read
            // as 0.
            return double.TryParse(node?.SelectSingleNode(xpath)?.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        protected void Text(System.Windows.Media.DrawingContext context, string text, double x, double y)
        {
            context.DrawText(new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Font, 11, Brushes.Black, 1.0), new Point(x, y));
        }
    }

    /// <summary>
    /// For the good and the bad views of a Red tool's summary ("views" node): how many were predicted
    /// good, in between and bad.
    /// </summary>
    public class RedScoreGraph : SummaryGraph
    {
        protected override void OnRender(System.Windows.Media.DrawingContext context)
        {
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), new Rect(0, 0, Width, Height));
            var classes = new[] { "good", "bad" };
            var predictions = new[] { ("pred_good", Brushes.Green), ("pred_inter", Brushes.Orange), ("pred_bad", Brushes.Red) };
            // The largest of the six counts, at least 1 so an empty summary draws no bars; the
            // tallest bar fills Height - 50, which is 250 at the default size.
            var most = Math.Max(1, classes.SelectMany(c => predictions.Select(p => Number(Summary, $"class[@id='{c}']/@{p.Item1}"))).Max());
            for (int c = 0; c < classes.Length; c++)
            {
                // With Width 300, the good group starts at x 20 and the bad group at x 160; each
                // group's three 30-wide bars sit 40 apart above y = Height - 25.
                var left = 20 + c * (Width - 20) / 2;
                Text(context, $"{classes[c]} ({Number(Summary, $"class[@id='{classes[c]}']/@count"):0})", left, Height - 20);
                for (int p = 0; p < predictions.Length; p++)
                {
                    var height = (Height - 50) * Number(Summary, $"class[@id='{classes[c]}']/@{predictions[p].Item1}") / most;
                    context.DrawRectangle(predictions[p].Item2, null, new Rect(left + p * 40, Height - 25 - height, 30, height));
                }
            }
        }
    }

    /// <summary>
    /// The ROC curve of a Red tool's summary ("views" node): its &lt;roc&gt;&lt;point fpr tpr&gt; points,
    /// over the diagonal of chance.
    /// </summary>
    public class RocGraph : SummaryGraph
    {
        protected override void OnRender(System.Windows.Media.DrawingContext context)
        {
            var size = Math.Min(Width, Height) - 20;
            // Puts tpr upward: at size 280, (0,0) maps to (10,290) and (1,1) maps to (290,10).
            Func<double, double, Point> at = (fpr, tpr) => new Point(10 + fpr * size, 10 + (1 - tpr) * size);
            context.DrawRectangle(Brushes.White, new Pen(Brushes.Gray, 1), new Rect(at(0, 1), at(1, 0)));
            context.DrawLine(new Pen(Brushes.LightGray, 1), at(0, 0), at(1, 1));
            // Points are joined in document order; with fewer than two points, or no summary, only
            // the frame and the diagonal are drawn.
            var points = Summary?.SelectNodes("roc/point")?.Cast<XmlNode>().Select(p => at(Number(p, "@fpr"), Number(p, "@tpr"))).ToList();
            for (int i = 1; points != null && i < points.Count; i++)
            {
                context.DrawLine(new Pen(Brushes.Blue, 2), points[i - 1], points[i]);
            }
        }
    }

    /// <summary>
    /// The confusion matrix of a Green tool's summary: a row per actual tag, a column per predicted
    /// one, from &lt;confusion&gt;&lt;cell actual predicted count&gt;. It hides itself when the summary has no
    /// predictions.
    /// </summary>
    public class ConfusionMatrix : SummaryGraph
    {
        public ConfusionMatrix()
        {
            // This runs after the base's redraw handler, which the base constructor registered
            // first.
            DataContextChanged += (o, a) => Visibility = Summary?.SelectSingleNode("//confusion/cell") != null ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnRender(System.Windows.Media.DrawingContext context)
        {
            var tags = Summary.SelectNodes("//tags/tag/@name").Cast<XmlNode>().Select(n => n.Value).ToList();
            // Labels take a 60-pixel margin; at Width 300 with 4 tags, each cell is 60 square.
            var cell = (Width - 60) / Math.Max(1, tags.Count);
            var most = Math.Max(1, Summary.SelectNodes("//confusion/cell/@count").Cast<XmlNode>().Max(n => Number(n, ".")));
            for (int row = 0; row < tags.Count; row++)
            {
                Text(context, tags[row], 0, 60 + row * cell);
                Text(context, tags[row], 60 + row * cell, 0);
                for (int column = 0; column < tags.Count; column++)
                {
                    // Cells that repeat an actual/predicted pair are added together; a pair with
                    // no cell counts 0.
                    var count = Summary.SelectNodes("//confusion/cell").Cast<XmlElement>()
                        .Where(c => c.GetAttribute("actual") == tags[row] && c.GetAttribute("predicted") == tags[column]).Sum(c => Number(c, "@count"));
                    // A count of 0 gives 255 (white), and the largest count gives 55, a deep blue.
                    var shade = (byte)(255 - 200 * count / most);
                    context.DrawRectangle(new SolidColorBrush(Color.FromRgb(shade, shade, 255)), new Pen(Brushes.Gray, 1), new Rect(60 + column * cell, 60 + row * cell, cell, cell));
                    Text(context, count.ToString("0", CultureInfo.CurrentCulture), 64 + column * cell, 64 + row * cell);
                }
            }
        }
    }
}
