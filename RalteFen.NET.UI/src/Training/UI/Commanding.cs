using System;
using System.Windows;
using System.Windows.Input;

namespace BeldeVia.Training.UI
{
    /// <summary>
    /// A tool was selected (null: none).
    /// </summary>
    public delegate void ToolSelectedHandler(ITool tool);

    /// <summary>
    /// A workspace was selected (null: none).
    /// </summary>
    public delegate void WorkspaceSelectedHandler(IWorkspace workspace);

    /// <summary>
    /// The user asked for the views a filter shows.
    /// </summary>
    public delegate void FilterRequestHandler(Filter filter);

    /// <summary>
    /// What the tool chain is used for: training its tools, or running them on new images (production).
    /// </summary>
    public enum ToolChainMode
    {
        Training,
        Run,
    }

    /// <summary>
    /// A command binding whose handlers cannot bring the program down: an exception they throw is
    /// shown to the user, and a CanExecute that throws disables the command.
    /// </summary>
    public class SaveCommandBinding : CommandBinding
    {
        public SaveCommandBinding(ICommand command, ExecutedRoutedEventHandler executed, CanExecuteRoutedEventHandler canExecute)
            : base(command,
                  (o, e) =>
                  {
                      try
                      {
                          executed(o, e);
                      }
                      catch (System.Exception ex)
                      {
                          MessageBox.Show(ex.Message, (command as RoutedUICommand)?.Text ?? "", MessageBoxButton.OK, MessageBoxImage.Error);
                      }
                  },
                  (o, e) =>
                  {
                      try
                      {
                          canExecute(o, e);
                      }
                      catch (System.Exception)
                      {
                          e.CanExecute = false;
                      }
                  })
        {
        }
    }

    /// <summary>
    /// The protocol the GUI's control talks to its library with.
    /// </summary>
    public enum ControlProtocol
    {
        Local,
        Http,
    }

    /// <summary>
    /// The protocol of the current session, for the panels whose jobs differ with it.
    /// </summary>
    public static class ControlProtocolType
    {
        public static ControlProtocol Current { get; private set; }

        public static void Initialize(ControlProtocol protocol)
        {
            Current = protocol;
        }
    }
}
