using System.Windows.Input;

namespace Cognex.Designer.DeepLearning.IDE.Plugins
{
	public static class ReportCommands
	{
		/// <summary>
		/// Name and description are read from plugin resources once, at type initialization.
		/// </summary>
		public static readonly RoutedUICommand CreateReport = new RoutedUICommand(
			PluginResources.ReportCreator.Resources.CreateReport,
			PluginResources.ReportCreator.Resources.CreatesAReport,
			typeof(ReportCommands)
		);
	}
}
