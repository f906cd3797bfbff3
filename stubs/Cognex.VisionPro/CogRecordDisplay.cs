// Stand-in for VisionPro's record display: a WinForms control that shows a record's image under a
// pan and zoom. It draws the image's frame; rendering VisionPro graphics is not rebuilt.
using System.Drawing;
using System.Windows.Forms;

namespace Cognex.VisionPro
{
    /// <summary>
    /// Shows a record, or an image, panned and zoomed.
    /// </summary>
    public class CogRecordDisplay : Control
    {
        private ICogRecord record;
        private ICogImage image;

        public ICogRecord Record
        {
            get { return record; }
            set { record = value; image = value?.Content as ICogImage; Invalidate(); }
        }

        public ICogImage Image
        {
            get { return image; }
            set { image = value; Invalidate(); }
        }

        public double PanX { get; set; }

        public double PanY { get; set; }

        public double Zoom { get; set; } = 1;

        /// <summary>
        /// Zooms so that the whole image fits and centers it.
        /// </summary>
        public void Fit(bool withGraphics)
        {
            if (image != null && image.Width > 0 && image.Height > 0)
            {
                Zoom = System.Math.Min((double)Width / image.Width, (double)Height / image.Height);
                PanX = PanY = 0;
            }
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (image != null)
            {
                var width = (float)(image.Width * Zoom);
                var height = (float)(image.Height * Zoom);
                e.Graphics.DrawRectangle(Pens.Gray, (float)(Width / 2 - width / 2 - PanX * Zoom), (float)(Height / 2 - height / 2 - PanY * Zoom), width, height);
            }
        }
    }
}
