/*
 * Adds a menu entry exported to the composition container as an IMenuAction, placed under a
 * RalteFen menu and shown with a checkbox. Running it asks the injected document manager to show
 * the tool window whose name is ViewInspector.ToolName.
 */
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.MainMenu;
using System.Composition;

namespace Cognex.Designer.DeepLearning.IDE.Plugins
{
    [Export(typeof(IMenuAction))]
    public class ShowViewInspectorAction : MenuActionBase
    {
        private readonly IDocumentManager _documentManager;

        [ImportingConstructor]
        public ShowViewInspectorAction(IDocumentManager documentManager)
        {
            _documentManager = documentManager;
            DisplayName = PluginResources.ViewInspector.Resources.ViewInspector;
            // The "|" separates menu levels, so the entry sits under a RalteFen menu.
            Path = "RalteFen|View Inspector";
            ToolTip = PluginResources.ViewInspector.Resources.OpenViewInspector;
            Position = 0;
            ActionType = ActionType.WithCheckbox;
        }

        protected override void OnExecute(object obj)
        {   
            // The window is found by name, so this constant must match the name the ViewInspector
            // tool window is exported under.
            _documentManager.ShowToolWindow(ViewInspector.ToolName);         
        }

        protected override bool CanExecute(object obj)
        {
            // No condition is checked, so the entry is enabled whatever the argument or the
            // current document.
            return true;
        } // CanExecute()
    }
}
