/*
 * Empty subclass that exposes System.Windows.Shell.WindowChrome under the EPPlus.Port namespace.
 */
using System.Windows.Shell;

namespace EPPlus.Port;

public class WindowChrome : System.Windows.Shell.WindowChrome
{
}
