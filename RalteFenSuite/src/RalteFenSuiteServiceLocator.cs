using BeldeVia.Training.UI.ViewModels;
using BeldeVia.UI;

namespace BeldeVia.Training.GUI
{
    /// <summary>
    /// Registers in the UI's service locator the view-model factories the main window's panels are made with.
    /// </summary>
    public static class RalteFenSuiteServiceLocator
    {
        public static void Initialize()
        {
            ServiceLocator.Instance.Register<IViewerViewModelFactory>(() => new ViewerViewModelFactory());
            ServiceLocator.Instance.Register<IDatabaseExplorerViewModelFactory>(() => new DatabaseExplorerViewModelFactory());
            ServiceLocator.Instance.Register<IDatabaseOverviewViewModelFactory>(() => new DatabaseOverviewViewModelFactory());
            ServiceLocator.Instance.Register<IToolParametersViewModelFactory>(() => new ToolParametersViewModelFactory());
        }
    }
}
