/*
 * Defines local RoutedCommand objects to close, maximize, minimize and restore a window, with
 * static methods that forward to WPF's System.Windows.SystemCommands helpers. The commands have no
 * handlers of their own. A window must add a CommandBinding that calls the matching method before
 * any of them has an effect.
 */
using System.Windows;
using System.Windows.Input;

namespace EPPlus.Port;

public static class SystemCommands
{
    public static RoutedCommand CloseWindowCommand { get; private set; }

    public static RoutedCommand MaximizeWindowCommand { get; private set; }

    public static RoutedCommand MinimizeWindowCommand { get; private set; }

    public static RoutedCommand RestoreWindowCommand { get; private set; }

    /// <summary>
    /// Each command is created once. These objects are separate from the framework's own
    /// SystemCommands commands, so bindings must reference these exact instances.
    /// </summary>
    static SystemCommands()
    {
        CloseWindowCommand = new RoutedCommand("CloseWindow", typeof(SystemCommands));
        MaximizeWindowCommand = new RoutedCommand("MaximizeWindow", typeof(SystemCommands));
        MinimizeWindowCommand = new RoutedCommand("MinimizeWindow", typeof(SystemCommands));
        RestoreWindowCommand = new RoutedCommand("RestoreWindow", typeof(SystemCommands));
    }

    public static void CloseWindow(Window window)
    {
        System.Windows.SystemCommands.CloseWindow(window);
    }

    public static void MaximizeWindow(Window window)
    {
        System.Windows.SystemCommands.MaximizeWindow(window);
    }

    public static void MinimizeWindow(Window window)
    {
        System.Windows.SystemCommands.MinimizeWindow(window);
    }

    public static void RestoreWindow(Window window)
    {
        System.Windows.SystemCommands.RestoreWindow(window);
    }
}
