// Stand-in for the Cognex Designer's UI helpers: relay commands and message boxes.
using System;
using System.Windows;
using System.Windows.Input;

namespace Cognex.Designer.UI.Utils
{
    /// <summary>
    /// A command that runs an action, when its condition allows.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter) => canExecute?.Invoke(parameter) ?? true;

        public void Execute(object parameter) => execute(parameter);
    }

    /// <summary>
    /// A command whose parameter is a T.
    /// </summary>
    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> execute)
            : base(parameter => execute((T)Convert.ChangeType(parameter, typeof(T), System.Globalization.CultureInfo.InvariantCulture)))
        {
        }
    }

    /// <summary>
    /// The Designer's message boxes.
    /// </summary>
    public static class MessageBoxHelper
    {
        public static void ShowError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public static void ShowInformation(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public static MessageBoxResult ShowQuestion(string message, string caption)
        {
            return MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        public static void ShowException(string caption, Exception exception)
        {
            MessageBox.Show(exception.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
