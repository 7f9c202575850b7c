using System.Windows;
using System.Windows.Input;

namespace EPPlus.Port
{
    /// <summary>
    /// Caption commands and window actions under this namespace. The actions forward to
    /// Microsoft.Windows.Shell.SystemCommands.
    /// </summary>
    public static class SystemCommands
    {
        /// <summary>
        /// The commands are owned by this type, not by the Shell class. Bindings must reference
        /// these properties, and the commands do nothing until a CommandBinding handles them.
        /// </summary>
        static SystemCommands()
        {
            SystemCommands.CloseWindowCommand = new RoutedCommand("CloseWindow", typeof(SystemCommands));
            SystemCommands.MaximizeWindowCommand = new RoutedCommand("MaximizeWindow", typeof(SystemCommands));
            SystemCommands.MinimizeWindowCommand = new RoutedCommand("MinimizeWindow", typeof(SystemCommands));
            SystemCommands.RestoreWindowCommand = new RoutedCommand("RestoreWindow", typeof(SystemCommands));
        }

        /// <summary>
        /// Set once in the static constructor and never reassigned, since the setter is private.
        /// </summary>
        public static RoutedCommand CloseWindowCommand { get; private set; }

        public static RoutedCommand MaximizeWindowCommand { get; private set; }

        public static RoutedCommand MinimizeWindowCommand { get; private set; }

        public static RoutedCommand RestoreWindowCommand { get; private set; }

        /// <summary>
        /// Closes the specified window.
        /// </summary>
        /// <param name="window">The window to close.</param>
        public static void CloseWindow(Window window)
        {
            // The window is passed through unchanged, so null handling is whatever the Shell call
            // does.
            Microsoft.Windows.Shell.SystemCommands.CloseWindow(window);
        }

        /// <summary>
        /// Maximizes the specified window.
        /// </summary>
        /// <param name="window">The window to maximize.</param>
        public static void MaximizeWindow(Window window)
        {
            Microsoft.Windows.Shell.SystemCommands.MaximizeWindow(window);
        }

        /// <summary>
        /// Minimizes the specified window.
        /// </summary>
        /// <param name="window">The window to minimize.</param>
        public static void MinimizeWindow(Window window)
        {
            Microsoft.Windows.Shell.SystemCommands.MinimizeWindow(window);
        }

        /// <summary>
        /// Restores the specified window.
        /// </summary>
        /// <param name="window">The window to restore.</param>
        public static void RestoreWindow(Window window)
        {
            Microsoft.Windows.Shell.SystemCommands.RestoreWindow(window);
        }
    }
}
