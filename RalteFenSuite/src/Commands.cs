/*
 * Defines the application's shared routed UI commands as static fields, each with its display text
 * and name read from the localized resources and Commands as its owner type. The commands carry no
 * behaviour of their own: a window or control that wants one to act must bind it with a
 * CommandBinding, and menu items or buttons invoke it by reference. Only Exit, ResetZoom and
 * ToggleFullScreen declare default keyboard gestures here; the rest can be triggered only through
 * a control or a gesture added elsewhere.
 */
using System.Windows.Input;

namespace BeldeVia.Training.GUI
{
    public static class Commands
    {
        /// <summary>
        /// Unlike the other commands, its display text and its name come from two different
        /// resource strings.
        /// </summary>
        public static readonly RoutedUICommand ToggleProductionMode = new RoutedUICommand(
            Properties.Resources.ProductionMode,
            Properties.Resources.ToggleProductionMode,
            typeof(Commands));

        /// <summary>
        /// Ctrl+Q fires this command wherever a binding for it is in scope.
        /// </summary>
        public static readonly RoutedUICommand Exit = new RoutedUICommand(
            Properties.Resources.Generic_Exit,
            Properties.Resources.Generic_Exit,
            typeof(Commands),
            new InputGestureCollection() { new KeyGesture(Key.Q, ModifierKeys.Control) });

        /// <summary>
        /// Key.D0 is the 0 key on the main row, so the gesture is Ctrl+0; the numeric keypad 0 does
        /// not match it.
        /// </summary>
        public static readonly RoutedUICommand ResetZoom = new RoutedUICommand(
            Properties.Resources.ResetZoom,
            Properties.Resources.ResetZoom,
            typeof(Commands),
            new InputGestureCollection() { new KeyGesture(Key.D0, ModifierKeys.Control) });

        /// <summary>
        /// The gesture needs both Ctrl and Shift held with F.
        /// </summary>
        public static readonly RoutedUICommand ToggleFullScreen = new RoutedUICommand(
            Properties.Resources.ToggleFullScreen,
            Properties.Resources.ToggleFullScreen,
            typeof(Commands),
            new InputGestureCollection() { new KeyGesture(Key.F, ModifierKeys.Control | ModifierKeys.Shift) });

        public static readonly RoutedUICommand ManagePlugins = new RoutedUICommand(
            Properties.Resources.ManagePlugins,
            Properties.Resources.ManagePlugins,
            typeof(Commands));

        public static readonly RoutedUICommand Documentation = new RoutedUICommand(
            Properties.Resources.Documentation,
            Properties.Resources.Documentation,
            typeof(Commands));

        public static readonly RoutedUICommand Support = new RoutedUICommand(
            Properties.Resources.Support,
            Properties.Resources.Support,
            typeof(Commands));

        public static readonly RoutedUICommand Language = new RoutedUICommand(
            Properties.Resources.Generic_Language,
            Properties.Resources.Generic_Language,
            typeof(Commands));

        public static readonly RoutedUICommand LogMessages = new RoutedUICommand(
            Properties.Resources.LogMessages,
            Properties.Resources.LogMessages,
            typeof(Commands));

        public static readonly RoutedUICommand LogWarnMessages = new RoutedUICommand(
            Properties.Resources.LogWarningMessages,
            Properties.Resources.LogWarningMessages,
            typeof(Commands));

        public static readonly RoutedUICommand UpdateLogMessages = new RoutedUICommand(
            Properties.Resources.Log_UpdateLogMessages,
            Properties.Resources.Log_UpdateLogMessages,
            typeof(Commands));

        public static readonly RoutedUICommand About = new RoutedUICommand(
            Properties.Resources.About,
            Properties.Resources.About,
            typeof(Commands));
    }
}
