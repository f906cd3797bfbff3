using System;
using System.Windows.Input;

namespace BeldeVia.UI.Contract
{
    /// <summary>
    /// A command a view model offers.
    /// </summary>
    public interface IRelayCommand : ICommand
    {
        /// <summary>
        /// Tells the bound controls to ask CanExecute again.
        /// </summary>
        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// A command that runs an action, when its condition allows.
    /// </summary>
    public class RelayCommand : IRelayCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => execute();

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Whether the graphics that mark new features are shown.
    /// </summary>
    public interface IShowNewFeatureGraphicsProvider
    {
        bool ShowNewFeatureGraphics { get; }
    }

    /// <summary>
    /// The graphics that mark new features were shown or hidden.
    /// </summary>
    public class ShowNewFeatureGraphicsChangedMessage
    {
        public ShowNewFeatureGraphicsChangedMessage(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }
}
