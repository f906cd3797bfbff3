namespace BeldeVia.Training.UI
{
    /// <summary>
    /// Shows the selected tool's parameters.
    /// </summary>
    public partial class ToolParameters
    {
        public ToolParameters()
        {
            InitializeComponent();
        }
    }
}
