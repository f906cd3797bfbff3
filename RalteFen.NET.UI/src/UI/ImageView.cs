/*
 * Scrollable image with a drawing overlay above it. Both sit in one grid that a shared scale
 * transform zooms, so the overlay stays aligned with the image at every zoom.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DrawingContext = BeldeVia.UI.ViewModels.DrawingContext;

namespace BeldeVia.UI
{
    /// <summary>
    /// An image with an overlay on it, zoomed with the mouse wheel.
    /// </summary>
    public class ImageView : ScrollViewer
    {
        /// <summary>
        /// Stretch.None keeps the image at its natural size, which is the size the overlay canvases
        /// are built for.
        /// </summary>
        private readonly Image image = new Image { Stretch = Stretch.None };
        private readonly ContentControl overlay = new ContentControl();
        private readonly ScaleTransform zoom = new ScaleTransform();

        public ImageView()
        {
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            // A LayoutTransform changes the grid's measured size, unlike a render transform, so
            // the scroll bars follow the zoom.
            var grid = new Grid { LayoutTransform = zoom, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            grid.Children.Add(image);
            grid.Children.Add(overlay);
            Content = grid;
        }

        public DrawingContext DrawingContext { get; } = new DrawingContext { ShowLabels = true };

        /// <summary>
        /// Shows the image, with the overlay on it (null for none).
        /// </summary>
        public void Show(IImage shown, ContentControl drawing)
        {
            image.Source = shown?.BitmapSource();
            overlay.Content = drawing;
        }

        public void ResetZoom()
        {
            zoom.ScaleX = zoom.ScaleY = 1;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // Wheel up multiplies the scale by 1.25 and wheel down by 0.8, which undoes it: 1 →
            // 1.25 → 1. Handling the event keeps the ScrollViewer from scrolling as well.
            var factor = e.Delta > 0 ? 1.25 : 0.8;
            zoom.ScaleX *= factor;
            zoom.ScaleY *= factor;
            e.Handled = true;
        }
    }
}
