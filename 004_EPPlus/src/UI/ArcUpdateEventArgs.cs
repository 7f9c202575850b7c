/*
 * Routed-event arguments that only pass the given event to RoutedEventArgs, adding no data.
 */
using System.Windows;

namespace EPPlus.UI
{
    public class ArcUpdateEventArgs : RoutedEventArgs
    {
        public ArcUpdateEventArgs(RoutedEvent ev) : base(ev)
        {
        }
    }
}
