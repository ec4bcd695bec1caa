using System;
using System.Windows.Threading;

namespace UAClient
{
    /// <summary>
    /// Runs view-model updates on the UI thread. Invoke touches no Dispatcher member itself,
    /// so code that calls it can run where no dispatcher was given.
    /// </summary>
    public static class UI
    {
        private static Action<Action> invoke;

        public static void Initialize(Dispatcher dispatcher)
        {
            invoke = dispatcher.Invoke;
        }

        public static void Invoke(Action action)
        {
            if (invoke != null)
            {
                invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
