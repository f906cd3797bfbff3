/*
 * Adds a tool entry to the main menu, discovered through its MEF export, that opens the report
 * creator tool window using the document manager passed to the importing constructor.
 */
using System.Composition;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.MainMenu;
using PluginResources.ReportCreator;

namespace Cognex.Designer.DeepLearning.IDE.Plugins
{
	[Export(typeof(IMenuAction))]
	public class ShowReportCreatorAction : MenuActionBase
	{
		private readonly IDocumentManager _documentManager;

		[ImportingConstructor]
		public ShowReportCreatorAction(IDocumentManager documentManager)
		{
			_documentManager = documentManager;

			DisplayName = Resources.ReportCreator;
			Path = "RalteFen|Report Creator";
			ToolTip = Resources.OpenReportCreator;
			Position = 0.0;
			ActionType = ActionType.Tool;
		}

		protected override void OnExecute(object obj)
		{
			_documentManager.ShowToolWindow(ReportCreator.ToolName);
		}

		/// <summary>
		/// The command argument is ignored, so the entry is always enabled.
		/// </summary>
		protected override bool CanExecute(object obj) => true;
	}
}
