/*
 * Appends timestamped log lines to one file per instance in a folder under the user's temp path.
 * Writing happens only while IsEnabled is true, and any I/O failure is silently ignored.
 * WriteSystemInfo also records the assembly versions and the operating system details read through
 * WMI.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;

namespace EPPlus.Util
{
    internal class LogUtil
    {

        private static LogUtil _instance = null;
        /// <summary>
        /// Each level's name (I, W, E, T) is written in brackets in each log line.
        /// </summary>
        private enum Level
        {
            I = 1,
            W = 2,
            E = 4,
            T = 8
        }

        // logファイルを保存しているフォルダ
        private static readonly string LOG_DIR_NAME = "Mivolix.PhotoPlus.Log";

        // シングルトン
        public static LogUtil GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LogUtil();
            }
            return _instance;
        }

        // デバッグログ出力
        public bool IsEnabled { get; set; }
        private string _basePath = string.Empty;
        private string _filePath = string.Empty;
        private string _fileName = string.Empty;

        private object _lockObj = new object();

        public LogUtil()
        {
            IsEnabled = false;

            // The timestamp runs to ten-thousandths of a second, so each instance writes to its
            // own file.
            _fileName = "EPPlus_" + DateTime.Now.ToString("yyyyMMdd_HHmmssffff", CultureInfo.InvariantCulture) + ".log";

            if (string.IsNullOrEmpty(_basePath))
            {
                _basePath = Path.Combine(
                                Path.GetTempPath(),
                                LOG_DIR_NAME);
            }

            if (string.IsNullOrEmpty(_filePath))
            {
                _filePath = Path.Combine(_basePath, _fileName);
            }
        }

        private void WriteLineText(string text, Level level)
        {
            if (!IsEnabled)
            {
                return;
            }

            try
            {
                // The folder is created on the first write, not when the instance is built.
                if (!Directory.Exists(_basePath))
                {
                    Directory.CreateDirectory(_basePath);
                }

                // Opens the file in append mode and closes it after each line, so lines from
                // earlier calls are kept.
                using (StreamWriter writer = new StreamWriter(_filePath, true))
                {
                    // Reads the method and type one frame above WriteLineText, that is, whichever
                    // method called it.
                    StackFrame stackFrame = new StackFrame(1);
                    String callerMethodName = stackFrame.GetMethod().Name;
                    String callerNamespaceName = stackFrame.GetMethod().ReflectedType.FullName;
                    String strLog = String.Format(
                        CultureInfo.InvariantCulture,
                        "{0} [{1}] {2}.{3} : {4}",
                        DateTime.Now.ToString("yyyy/MM/dd/HH:mm:ss:ffff", CultureInfo.InvariantCulture),
                        level.ToString("F"),
                        callerNamespaceName,
                        callerMethodName,
                        text);
                    writer.WriteLine(strLog);
                }
            }
            catch
            {
                // ファイルに書き込みが失敗した場合は知らぬ
            }
        }

        public void I(string msg)
        {
            if (!IsEnabled)
            {
                return;
            }
            WriteLineText(msg, Level.I);
        }

        public void W(string msg)
        {
            if (!IsEnabled)
            {
                return;
            }
            WriteLineText(msg, Level.W);
        }

        public void E(string msg)
        {
            if (!IsEnabled)
            {
                return;
            }
            WriteLineText(msg, Level.E);
        }

        public void Trace(string msg)
        {
            if (!IsEnabled)
            {
                return;
            }
            WriteLineText(msg, Level.T);
        }

        public void WriteSystemInfo(string time)
        {
            if (!IsEnabled)
            {
                return;
            }

            string str = "";
            str += "ApplicationStartUpTime = " + time + " ";

            // バージョン情報
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            // Both version values come from the file version information of the executing
            // assembly.
            str += String.Format(CultureInfo.InvariantCulture, "FileVersion={0}, ProductVersion={1}", fvi.FileVersion, fvi.ProductVersion);

            // OSのビット数
            string buildType = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";

            // OS情報
            ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection inst = mc.GetInstances();
            // Adds one line per operating system instance that WMI returns, with its caption,
            // service pack, bitness and language code.
            foreach (ManagementObject obj in inst)
            {
                str += String.Format(CultureInfo.InvariantCulture, "\r\n{0}(SP={1})({2}) Language={3}",
                        obj["Caption"], obj["CSDVersion"], buildType, obj["OSLanguage"]);
            }

            WriteLineText(str, Level.I);
            inst.Dispose();
            mc.Dispose();
        }
    }
}
