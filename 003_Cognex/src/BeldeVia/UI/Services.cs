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

    public class IsExpertModeChangedMessage
    {
        public IsExpertModeChangedMessage(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class IsDlagen1ModeChangedMessage
    {
        public IsDlagen1ModeChangedMessage(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class IsPreviewModeChangedMessage
    {
        public IsPreviewModeChangedMessage(bool value)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    /// <summary>
    /// Asks the main window to show an element in its status bar.
    /// </summary>
    public class AddToStatusbarMessage
    {
        public AddToStatusbarMessage(object element)
        {
            Element = element;
        }

        public object Element { get; }
    }

    /// <summary>
    /// Asks the main window to take an element out of its status bar.
    /// </summary>
    public class RemoveFromStatusbarMessage
    {
        public RemoveFromStatusbarMessage(object element)
        {
            Element = element;
        }

        public object Element { get; }
    }
}
