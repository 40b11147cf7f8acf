// Stand-in for UnityFx.Async's main-thread dispatch: actions run on the frame loop's thread.
using System;
using System.Collections.Concurrent;

namespace UnityFx.Async
{
    public static class AsyncUtility
    {
        private static readonly ConcurrentQueue<Action> _queued = new ConcurrentQueue<Action>();
        private static int _mainThread;

        public static void SendToMainThread(Action action)
        {
            if (Environment.CurrentManagedThreadId == _mainThread)
            {
                action();
            }
            else
            {
                _queued.Enqueue(action);
            }
        }

        internal static void RunQueued()
        {
            _mainThread = Environment.CurrentManagedThreadId;
            while (_queued.TryDequeue(out Action action))
            {
                action();
            }
        }
    }
}
