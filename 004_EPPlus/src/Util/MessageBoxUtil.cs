/*
 * Shows the app's CustomMessageBox for alerts, errors, two- and three-button confirmations, and
 * information messages that can be suppressed. Every call is marshalled onto the WPF dispatcher
 * thread with a synchronous Invoke. Worker threads therefore block until the user answers, and the
 * box's result comes back to them. The owner window is chosen inside that dispatcher call.
 * Suppressed information message IDs are read from and written to AppConfig's
 * NotDisplayMessageIds.
 */
using System;
using System.Linq;
using System.Windows;
using EPPlus.Dialog;
using EPPlus.Properties;

namespace EPPlus.Util
{
    /// <summary>
    /// アプリ共通のメッセージボックス（CustomMessageBox）を表示する
    /// </summary>
    public static class MessageBoxUtil
    {
        /// <summary>
        /// 「次回から表示しない」を選べるメッセージのID（設定 NotDisplayMessageIDs に保存する）
        /// </summary>
        public enum MessageID
        {
            /// <summary>
            /// The integer value is what gets stored in settings, so renumbering an ID makes a
            /// previously suppressed message appear again.
            /// </summary>
            A40 = 40,
        }

        /// <summary>
        /// 警告（OKボタンのみ）
        /// </summary>
        public static void ShowAlert(string message)
        {
            Show(message, MessageBoxButton.OK, new[] { Resources.IDS_OK });
        }

        /// <summary>
        /// エラー（OKボタンのみ）
        /// </summary>
        public static void ShowError(string message)
        {
            Show(message, MessageBoxButton.OK, new[] { Resources.IDS_OK });
        }

        /// <summary>
        /// 確認（はい／キャンセル）。Yes または Cancel を返す
        /// </summary>
        public static MessageBoxResult ShowConfirmation(string message, string yesButtonText, string cancelButtonText)
        {
            return Show(message, MessageBoxButton.OKCancel, new[] { yesButtonText, cancelButtonText });
        }

        /// <summary>
        /// 確認（はい／いいえ／キャンセル）。Yes、No または Cancel を返す
        /// </summary>
        public static MessageBoxResult ShowConfirmation(string message, string yesButtonText, string noButtonText, string cancelButtonText)
        {
            return Show(message, MessageBoxButton.YesNoCancel, new[] { yesButtonText, noButtonText, cancelButtonText });
        }

        /// <summary>
        /// 伝えるだけのメッセージ。「次回から表示しない」を選ばれたIDは以後表示しない
        /// </summary>
        public static void ShowJustConveyInformation(string message, string okButtonText, MessageID messageId)
        {
            AppConfig config = AppConfig.GetInstance();
            var notDisplayIds = config.NotDisplayMessageIds;
            // An ID stays in the list only once, because this early return skips the Add below for
            // IDs already stored.
            if (notDisplayIds.Contains((int)messageId))
            {
                return;
            }

            // The extra true argument shows the box's extra option for this kind of message. The
            // second item of the returned tuple decides suppression below.
            var result = OnUIThread(() => CustomMessageBox.Show(GetOwner(), message, Resources.IDS_APP_TITLE, MessageBoxButton.OK, new[] { okButtonText }, true));
            if (!result.Item2)
            {
                // When the tuple's second item is false, the ID is added and the list is written
                // back through the NotDisplayMessageIds setter.
                notDisplayIds.Add((int)messageId);
                config.NotDisplayMessageIds = notDisplayIds;
            }
        }

        private static MessageBoxResult Show(string message, MessageBoxButton button, string[] buttonText)
        {
            return OnUIThread(() => CustomMessageBox.Show(GetOwner(), message, Resources.IDS_APP_TITLE, button, buttonText));
        }

        private static T OnUIThread<T>(Func<T> show)
        {
            // Invoke runs the delegate synchronously on the UI thread and returns its result. It
            // works whether the caller is already on the UI thread or not. It requires
            // Application.Current to exist.
            return Application.Current.Dispatcher.Invoke(show);
        }

        /// <summary>
        /// 表示中のアクティブなウィンドウ。なければ表示中のメインウィンドウ、それもなければ null（オーナーなし）
        /// </summary>
        private static Window GetOwner()
        {
            // This runs inside the dispatcher call, which is required because Application.Windows
            // and window state are only readable on the UI thread.
            Window owner = Application.Current.Windows.OfType<Window>().FirstOrDefault(window => window.IsActive && window.IsVisible);
            // The null-conditional check covers a MainWindow that is not yet set, as well as one
            // that is hidden.
            if (owner == null && Application.Current.MainWindow?.IsVisible == true)
            {
                owner = Application.Current.MainWindow;
            }
            return owner;
        }
    }
}
