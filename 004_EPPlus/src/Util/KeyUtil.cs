/*
 * Tells whether a key press, combined with the modifier keys currently held, matches one of the
 * WPF Undo or Redo command's key gestures. Any exception raised while matching is logged and
 * treated as no match.
 */
using System;
using System.Linq;
using System.Windows.Input;

namespace EPPlus.Util
{
    internal static class KeyUtil
    {
        public static bool IsInputUndoKey(Key inputKey)
        {
            var gestureList = ApplicationCommands.Undo.InputGestures.OfType<KeyGesture>();
            try
            {
                // Keyboard.Modifiers is read at the time of the call, so this must run while the
                // key event is being handled.
                if (gestureList.Any(gesture => gesture.Key == inputKey && gesture.Modifiers == Keyboard.Modifiers))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // エラーログを出力する
                LogUtil.GetInstance().E("An error occurred: " + ex.Message);
                return false;
            }

            return false;
        }

        public static bool IsInputRedoKey(Key inputKey)
        {
            var gestureList = ApplicationCommands.Redo.InputGestures.OfType<KeyGesture>();
            try
            {
                if (gestureList.Any(gesture => gesture.Key == inputKey && gesture.Modifiers == Keyboard.Modifiers))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // エラーログを出力する
                LogUtil.GetInstance().E("An error occurred: " + ex.Message);
                return false;
            }
            return false;
        }

        public static bool IsInputUndoOrRedoKey(Key inputKey)
        {
            // Undo・Redoのいずれかのキー入力かを確認する
            if (IsInputUndoKey(inputKey) || IsInputRedoKey(inputKey))
            {
                return true;
            }
            return false;
        }
    }
}
