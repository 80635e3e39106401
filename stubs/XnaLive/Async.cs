// Part of the stand-in for XNA's Xbox LIVE services: the Begin/End pairs of the stand-in
// complete on another thread, as XNA's did.
using System;
using System.Threading.Tasks;

namespace Microsoft.Xna.Framework
{
    static class Async
    {
        public static IAsyncResult Begin<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(s => work(), state);
            if (callback != null) task.ContinueWith(t => callback(t));
            return task;
        }

        public static T End<T>(IAsyncResult result)
        {
            return ((Task<T>)result).GetAwaiter().GetResult();
        }
    }
}
