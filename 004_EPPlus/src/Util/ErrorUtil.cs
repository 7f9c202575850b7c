/*
 * Shows an error dialog built from the UNEXPECTED_ERROR resource, filled with the code that
 * errorStrDict holds for the given tag.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace EPPlus.Util
{
    class ErrorUtil
    {
        public static void ShowErrorMeesage(ErrorTag tag)
        {
            // The invariant culture keeps the formatting independent of the user's locale.
            MessageBoxUtil.ShowError(string.Format(CultureInfo.InvariantCulture, Properties.Resources.UNEXPECTED_ERROR, errorStrDict[tag]));
        }

        public enum ErrorTag
        {
            ErrorFileNotExit,
            ErrorFileIO,
            ErrorFileNotDelete,
        }

        public static Dictionary<ErrorTag, string> errorStrDict = new Dictionary<ErrorTag, string>()
        {
            {ErrorTag.ErrorFileNotDelete, "E00001" },
        };

    }
}
