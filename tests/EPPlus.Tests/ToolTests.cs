/*
 * Checks that SettingDataManager.SaveSettings, called straight after construction, leaves values
 * already stored in Settings.Default intact while exposing "A4" and the saved edit mode. The body
 * runs on a separate foreground thread, and any exception it throws is carried back to the xunit
 * thread.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using EPPlusTool.Data;
using EPPlusTool.Properties;
using Xunit;

namespace EPPlus.Tests
{
    public class ToolTests
    {
        /// <summary>
        /// LoadSettings can't run here: its setters open print queues (System.Printing).
        /// </summary>
        [Fact]
        public void SettingDataManager_SaveWithoutPrinter_KeepsTheSavedSettings()
        {
            RunOnForegroundThread(() =>
            {
                var settings = Settings.Default;
                try
                {
                    // These values are persisted first, so any overwrite by SaveSettings would
                    // show up after Reload.
                    settings.Photo_QueueName = "Saved printer";
                    settings.Photo_PaperSize_Value = 9;
                    settings.Clip_EditMode = true;
                    settings.Save();

                    var manager = new SettingDataManager();
                    manager.SaveSettings();
                    settings.Reload();

                    Assert.Equal("A4", manager.SettingDataPhoto.MediaId);
                    Assert.True(manager.SettingDataClip.IsEditMode);
                    Assert.Equal("Saved printer", settings.Photo_QueueName);
                    Assert.Equal(9, settings.Photo_PaperSize_Value);
                }
                finally
                {
                    // Reset restores the defaults so the test values stay out of later runs.
                    settings.Reset();
                }
            });
        }

        /// <summary>
        /// The tool's AppConfig refuses a background thread, and xunit runs tests on those.
        /// </summary>
        private static void RunOnForegroundThread(Action action)
        {
            Exception error = null;
            // A new Thread is a foreground thread by default, which is what the tool's AppConfig
            // needs.
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.Start();
            thread.Join();
            if (error != null)
            {
                // ExceptionDispatchInfo rethrows with the worker's original stack trace. The check
                // runs after Join, so the worker has finished writing error.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }
    }
}
