/*
 * Stand-in for MMXNET's ActionQueue<T> and utils: queued functions run one after another, in the
 * order they were queued, on a worker of their own; utils turns bytes into hex text.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace MMXNET
{
    public class ActionQueue<T>
    {
        private readonly BlockingCollection<Func<T>> queue = new BlockingCollection<Func<T>>();

        public ActionQueue()
        {
            new Thread(() =>
            {
                foreach (Func<T> action in queue.GetConsumingEnumerable())
                {
                    try { action(); }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Queue(Func<T> action)
        {
            queue.Add(action);
        }
    }

    public static class utils
    {
        public static string ByteArrayToHexString(byte[] data)
        {
            return string.Concat(data.Select(b => b.ToString("X2")));
        }
    }
}
