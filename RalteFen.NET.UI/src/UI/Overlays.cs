/*
 * Extension methods that turn library images into frozen WPF bitmaps, and views or markings into
 * overlay canvases. Each OverlayDrawing sizes a canvas and lets Draw add every outline and
 * optional labels under a matrix transform. It then wraps the canvas in a ContentControl of the
 * same size for ImageView.Show.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using BeldeVia.Training;
using DrawingContext = BeldeVia.UI.ViewModels.DrawingContext;

namespace BeldeVia.UI
{
    /// <summary>
    /// The library's images, sizes and markings as WPF sees them.
    /// </summary>
    public static class Overlays
    {
        /// <summary>
        /// The size as a WPF size.
        /// </summary>
        public static System.Windows.Size wpf(this Training.Size size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }

        /// <summary>
        /// The image decoded for WPF.
        /// </summary>
        public static BitmapSource BitmapSource(this IImage image)
        {
            // A WpfImage already holds its decoded bitmap; any other image is decoded from its
            // Data bytes.
            return image is WpfImage wpfImage ? wpfImage.BitmapSource() : Decode(image.Data);
        }

        internal static BitmapSource Decode(byte[] data)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the bitmap no longer needs the
            // MemoryStream. Freeze then makes the bitmap read-only and usable from any thread.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = new MemoryStream(data);
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>
        /// The outline of one view, the size of the view.
        /// </summary>
        public static ContentControl OverlayDrawing(this IView view, DrawingContext context)
        {
            var canvas = new Canvas { Width = view.Size.Width, Height = view.Size.Height };
            // The identity pose puts the single view at the canvas origin, so the canvas is
            // exactly the view's size.
            Draw(canvas, view, Matrix.Identity, context);
            return new ContentControl { Width = canvas.Width, Height = canvas.Height, Content = canvas };
        }

        /// <summary>
        /// The outlines of the views the filter takes, placed in the sample's image.
        /// </summary>
        public static ContentControl OverlayDrawing(this IMarking marking, DrawingContext context, Func<IView, int, bool> filter)
        {
            // The canvas takes the sample image's size and each view is placed by its own Pose.
            // The filter sees each view together with its index in Views.
            var canvas = new Canvas { Width = marking.ImageInfo.Width, Height = marking.ImageInfo.Height };
            foreach (var view in marking.Views.Where((v, index) => filter(v, index)))
            {
                Draw(canvas, view, view.Pose, context);
            }
            return new ContentControl { Width = canvas.Width, Height = canvas.Height, Content = canvas };
        }

        private static void Draw(Canvas canvas, IView view, Matrix pose, DrawingContext context)
        {
            // Views marked Train get a lime green outline, and all others, unlabeled ones
            // included, get orange. The pose matrix places the rectangle relative to the canvas
            // origin.
            var outline = new Rectangle
            {
                Width = view.Size.Width,
                Height = view.Size.Height,
                Stroke = view is ILabeledView labeled && labeled.Train ? Brushes.LimeGreen : Brushes.Orange,
                StrokeThickness = 2,
                RenderTransform = new MatrixTransform(pose),
            };
            canvas.Children.Add(outline);
            // Labels are drawn only when the context asks for them and the view has at least one;
            // they are joined by commas, so ["a", "b"] gives "a, b". The text takes the same pose,
            // so it starts at the outline's corner.
            if (context.ShowLabels && view is ILabeledView withLabels && withLabels.Labels.Count > 0)
            {
                canvas.Children.Add(new TextBlock
                {
                    Text = string.Join(", ", withLabels.Labels),
                    Foreground = Brushes.Yellow,
                    RenderTransform = new MatrixTransform(pose),
                });
            }
        }
    }
}
