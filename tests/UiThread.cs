using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Tests
{
    /// <summary>
    /// One STA thread for every Windows Forms object of the tests. Under Mono, Application.Exit
    /// posts its quit message to the thread that first used Windows Forms, so the message loops
    /// that the tests start must run on that same thread.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        public static Task Start(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            work.Add(() =>
            {
                try { action(); done.SetResult(true); }
                catch (Exception ex) { done.SetException(ex); }
            });
            return done.Task;
        }

        public static void Run(Action action) => Start(action).GetAwaiter().GetResult();

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            Run(() => { result = func(); });
            return result;
        }
    }
}
