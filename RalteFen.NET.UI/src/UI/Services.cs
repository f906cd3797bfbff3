using System.Windows;

namespace BeldeVia.UI
{
    /// <summary>
    /// Places windows.
    /// </summary>
    public static class WindowService
    {
        /// <summary>
        /// Makes the application's main window the owner of the window, when it has another one.
        /// </summary>
        public static void SetOwnerToApplication(Window window)
        {
            var main = Application.Current?.MainWindow;
            if (main != null && main != window && main.IsLoaded)
            {
                window.Owner = main;
            }
        }
    }

    /// <summary>
    /// Expert mode: the panels show their advanced settings.
    /// </summary>
    public interface IExpertModeStateService
    {
        bool IsExpertMode { get; set; }
    }

    /// <summary>
    /// Mode for first-generation devices.
    /// </summary>
    public interface IDlagen1ModeStateService
    {
        bool IsDlagen1Mode { get; set; }
    }

    /// <summary>
    /// Preview mode: features not yet released are shown.
    /// </summary>
    public interface IPreviewModeStateService
    {
        bool IsPreviewMode { get; set; }
    }

    /// <summary>
    /// A mode was switched on or off.
    /// </summary>
    public abstract class ModeChangedMessage
    {
        protected ModeChangedMessage(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class IsExpertModeChangedMessage : ModeChangedMessage
    {
        public IsExpertModeChangedMessage(bool value) : base(value)
        {
        }
    }

    public class IsDlagen1ModeChangedMessage : ModeChangedMessage
    {
        public IsDlagen1ModeChangedMessage(bool value) : base(value)
        {
        }
    }

    public class IsPreviewModeChangedMessage : ModeChangedMessage
    {
        public IsPreviewModeChangedMessage(bool value) : base(value)
        {
        }
    }

    /// <summary>
    /// Asks the main window about an element of its status bar.
    /// </summary>
    public abstract class StatusbarMessage
    {
        protected StatusbarMessage(object element)
        {
            Element = element;
        }

        public object Element { get; }
    }

    /// <summary>
    /// Asks the main window to show an element in its status bar.
    /// </summary>
    public class AddToStatusbarMessage : StatusbarMessage
    {
        public AddToStatusbarMessage(object element) : base(element)
        {
        }
    }

    /// <summary>
    /// Asks the main window to take an element out of its status bar.
    /// </summary>
    public class RemoveFromStatusbarMessage : StatusbarMessage
    {
        public RemoveFromStatusbarMessage(object element) : base(element)
        {
        }
    }
}
