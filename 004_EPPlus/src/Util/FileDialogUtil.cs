/*
 * Shows a file-open dialog whose title, filter and starting folder are chosen from ReadObject. It
 * returns the selected paths, or null when the dialog is closed without confirming. AppConfig's
 * IsMultipleExecutionProhibited is held true while the modal dialog is open. After a confirmed
 * choice, the folder of the first selected file is stored, so the next Photo dialog opens there.
 */
using System.IO;
using Microsoft.Win32;

namespace EPPlus.Util
{
    public static class FileDialogUtil
    {
        public static string[] FileOpenDialog(ReadObject readObject, bool multiselect)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = GetTitle(readObject);
            openFileDialog.Filter = GetFilter(readObject);
            openFileDialog.InitialDirectory = GetInitialDirectory(readObject);
            openFileDialog.Multiselect = multiselect;

            AppConfig.GetInstance().IsMultipleExecutionProhibited = true;
            bool? result = openFileDialog.ShowDialog();
            AppConfig.GetInstance().IsMultipleExecutionProhibited = false;
            if (result == false || result == null)
            {
                return null;
            }
            AppConfig.SetDefaultPhotoDialogDir(Path.GetDirectoryName(openFileDialog.FileName));
            return openFileDialog.FileNames;
        }
        /// <summary>
        /// For a ReadObject other than Photo, these helpers return empty strings, which leaves the
        /// dialog's title, filter and folder unset.
        /// </summary>
        private static string GetTitle(ReadObject readObject)
        {
            if (readObject == ReadObject.Photo)
            {
                return Properties.Resources.IDS_IMAGE_SELECTION;
            }
            return "";
        }
        private static string GetFilter(ReadObject readObject)
        {
            if (readObject == ReadObject.Photo)
            {
                // The resource label is put before the configured extension filter, and the
                // combined text must follow the dialog's Filter syntax.
                return Properties.Resources.IDS_IMAGE_FILE + AppConfig.GetInstance().PhotoFrameFileExtFilter;
            }
            return "";
        }
        private static string GetInitialDirectory(ReadObject readObject)
        {
            if (readObject == ReadObject.Photo)
            {
                return AppConfig.GetDefaultPhotoDialogDir();
            }
            return "";
        }
        public enum ReadObject
        {
            Photo
        };
    }
}
