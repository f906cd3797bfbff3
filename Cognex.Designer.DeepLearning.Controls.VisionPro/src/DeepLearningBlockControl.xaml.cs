namespace Cognex.Designer.DeepLearning.Controls.VisionPro
{
	/// <summary>
	/// The buttons of the deployed tweaking element: open, save, export and redeploy the workspace.
	/// </summary>
	public partial class DeepLearningBlockControl
	{
		public DeepLearningBlockControl()
		{
			InitializeComponent();
		}
	}
}
