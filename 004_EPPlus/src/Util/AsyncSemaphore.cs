/*
 * Limits concurrent async work to a permit count. WaitAsync hands out a shared, already-completed
 * task while permits remain, and otherwise queues a pending task. Release passes its permit
 * straight to the oldest queued waiter, or returns it to the count if none is waiting. One lock on
 * the queue guards both the count and the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EPPlus.Util
{
    internal class AsyncSemaphore
    {
        private int _currentCnt = 0;
        private TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();


        internal AsyncSemaphore(int count)
        {
            _tcs.SetResult(true);

            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("InitCnt");
            }

            _currentCnt = count;
        }

        internal Task WaitAsync()
        {
            Task task;

            lock (_waiters)
            {
                if (_currentCnt > 0)
                {
                    _currentCnt--;
                    task = _tcs.Task;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    task = waiter.Task;
                }
            }

            return task;
        }

        internal void Release()
        {
            TaskCompletionSource<bool> postWaitTask = null;

            lock (_waiters)
            {
                if (_waiters.Count > 0)
                {
                    postWaitTask = _waiters.Dequeue();
                }
                else
                {
                    _currentCnt++;
                }
            }

            if (postWaitTask != null)
            {
                // Completed outside the lock so that continuations running synchronously do not
                // execute while the lock is held.
                postWaitTask.SetResult(true);
            }
        }
    }
}
