using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using EPPlus.Util;
using EPPlusTool.Data;
using AppConfig = EPPlusTool.Util.AppConfig;

namespace EPPlusTool.Services
{
    /// <summary>
    /// Prints dropped photos on the photo template through EPPlus, and PDFs through Adobe Reader.
    /// </summary>
    public class DropFileService
    {
        /// <summary>
        /// Each file must be a supported photo, or a PDF when Adobe Reader is installed.
        /// </summary>
        public bool IsValid(string[] files)
        {
            return files != null && files.Length > 0
                && files.All(file => IsPhoto(file) || (IsPdf(file) && PrintManager.GetInstance().IsAvailableAdobeReader()));
        }

        public async Task OnDropAsync(string[] files)
        {
            var printManager = PrintManager.GetInstance();
            foreach (var file in files)
            {
                if (IsPhoto(file))
                {
                    printManager.Initialize();
                    printManager.ImageFilePath = file;
                    await printManager.ExecutePrintProcessAsync(PrintManager.SettingDataType.Photo);
                    CountUp(GoogleAnalyticsForTool.CountType.DropPhoto);
                }
                else if (IsPdf(file))
                {
                    if (!await TaskUtil.Run(() => printManager.ExecutePrintProcessDoc(file)))
                    {
                        MessageBox.Show(Properties.Resources.IDS_ERR_NOTPRINTED, Properties.Resources.IDS_APP_NAME, MessageBoxButton.OK, MessageBoxImage.Error);
                        continue;
                    }
                    CountUp(GoogleAnalyticsForTool.CountType.DropDocument);
                }
            }
        }

        private static bool IsPhoto(string file)
        {
            return AppConfig.SupportedImageFileExtList.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        private static bool IsPdf(string file)
        {
            return string.Equals(Path.GetExtension(file), AppConfig.PDFFileNameExtension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Add leaves only this counter at one, and Regist adds the counters to the stored ones.
        /// </summary>
        private static void CountUp(GoogleAnalyticsForTool.CountType type)
        {
            var ga = GoogleAnalyticsForTool.GetInstance();
            ga.Add(type);
            ga.Regist();
        }
    }
}
