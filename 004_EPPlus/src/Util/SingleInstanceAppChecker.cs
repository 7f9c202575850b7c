/*
 * Detects a second running copy of the app with a named mutex in the session-local namespace.
 * Initialize must run first. It keeps the mutex only in the first process. Release later frees it
 * on the owning thread.
 */
using System.Threading;

namespace EPPlus.Util
{
    /// <summary>
    /// 多重起動を判定するクラス
    /// </summary>
    internal static class SingleInstanceAppChecker
    {
        // ミューテックス名
        private static readonly string MutexName = "Local\\EPPlus.SingleInstance";

        /// <summary>
        /// The static field keeps the owned mutex alive for the process's lifetime until Release.
        /// </summary>
        private static Mutex _mutex;

        /// <summary>
        /// 最初のプロセスならミューテックスを保持して true を返す
        /// </summary>
        public static bool Initialize()
        {
            bool createdNew;
            // createdNew is false when another process already created this name. Initial
            // ownership is then not granted.
            var mutex = new Mutex(true, MutexName, out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }
            _mutex = mutex;
            return true;
        }

        /// <summary>
        /// 保持していればミューテックスを解放する
        /// </summary>
        public static void Release()
        {
            if (_mutex == null)
            {
                return;
            }
            // ReleaseMutex must run on the thread that called Initialize. Clearing the field makes
            // a second Release a no-op.
            _mutex.ReleaseMutex();
            _mutex.Dispose();
            _mutex = null;
        }
    }
}
