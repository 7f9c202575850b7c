/*
 * Wrappers that start work through Task.Factory.StartNew, including a sleeping delay and a
 * dispatcher call whose task completes once the queued action has run.
 */
using System;
using System.Threading.Tasks;
using System.Windows;

namespace EPPlus.Util
{
    class TaskUtil
    {
        internal static Task Delay(int millisecondsDelay)
        {
            return Task.Factory.StartNew(() => System.Threading.Thread.Sleep(millisecondsDelay));
        }

        internal static Task DispatcherBeginInvokeAsync(FrameworkElement o, Action action)
        {
            // A background task blocks until the action finishes. Waiting synchronously on this
            // task from o's dispatcher thread would never finish.
            return Task.Factory.StartNew(() => o.Dispatcher.BeginInvoke(action).Wait());
        }

        internal static Task<T> Run<T>(Func<T> function)
        {
            return Task.Factory.StartNew(function);
        }

        internal static Task Run(Action action)
        {
            return Task.Factory.StartNew(action);
        }
    }
}
