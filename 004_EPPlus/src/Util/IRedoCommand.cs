/*
 * Declares a contract to redo an action and report its working file names.
 */
using EPPlus.Data;
using System.Windows.Controls;

namespace EPPlus.Util
{
    public interface IRedoCommand
    {
        void Redo();
        string[] GetWorkFileNames();
    }
}
