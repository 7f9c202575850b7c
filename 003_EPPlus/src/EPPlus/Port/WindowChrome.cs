/*
 * Exposes the Shell library's window chrome type under this project's namespace.
 */
namespace EPPlus.Port
{
    public class WindowChrome : Microsoft.Windows.Shell.WindowChrome
    {
    }
}
