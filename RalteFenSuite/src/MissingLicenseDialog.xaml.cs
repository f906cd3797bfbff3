namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Tells the user that no licence was found.
    /// </summary>
    public partial class MissingLicenseDialog
    {
        public MissingLicenseDialog()
        {
            InitializeComponent();
        }
    }
}
