/*
 * Shared routed commands for input bindings, each created once as a static field with no name,
 * owner type or input gestures attached.
 */
using System.Windows.Input;

namespace EPPlus.Util
{
    /// <summary>
    /// Command Class
    /// </summary>
    public static class Commands
    {
        public static RoutedCommand OkCommand = new RoutedCommand();
        public static RoutedCommand EditCommand = new RoutedCommand();
        public static RoutedCommand SelectCommand = new RoutedCommand();
        public static RoutedCommand UnselectCommand = new RoutedCommand();
        public static RoutedCommand ReadCommand = new RoutedCommand();
        public static RoutedCommand WriteCommand = new RoutedCommand();
    }
}
