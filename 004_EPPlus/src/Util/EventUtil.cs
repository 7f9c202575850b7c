using System;

namespace EPPlus.Util
{
    internal static class EventUtil
    {
        /// <summary>
        /// 指定したイベントにハンドラが登録されているかどうか
        /// </summary>
        /// <param name="eventDelegate"></param>
        /// <param name="handler"></param>
        /// <returns>登録されている場合はtrue / 登録されていない場合はfalse</returns>
        public static bool IsEventHandlerAdded(Delegate eventDelegate, EventHandler handler)
        {
            // イベントにハンドラが登録されていない場合は eventは null になるため注意
            // 複数のハンドラが登録された場合 getInvocationList で ハンドラの一覧を取得できます
            if (eventDelegate != null)
            {
                // Each handler in a multicast delegate is compared by delegate equality, meaning
                // the same target and method. A handler subscribed as an equal delegate is found
                // even if it is a different instance.
                foreach (var item in eventDelegate.GetInvocationList())
                {
                    if (item == handler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
