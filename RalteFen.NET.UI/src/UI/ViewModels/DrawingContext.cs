namespace BeldeVia.UI.ViewModels
{
    /// <summary>
    /// What an overlay draws beside the views' outlines.
    /// </summary>
    public class DrawingContext
    {
        /// <summary>
        /// Draws each view's labels.
        /// </summary>
        public bool ShowLabels { get; set; }
    }
}
