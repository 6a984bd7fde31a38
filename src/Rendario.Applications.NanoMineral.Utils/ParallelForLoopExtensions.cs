using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Rendario.Applications.NanoMineral.Utils
{
    public static class ParallelForLoopExtensions
    {
        /// <summary>
        /// Run body(i) for every i from 0 to iterations - 1 on up to maxThreads threads, and return when all are done.
        /// All the indices that share i % maxThreads run on one thread, so a caller may keep state per slot without a lock.
        /// </summary>
        /// <param name="iterations">The number of iterations</param>
        /// <param name="body">The body of the loop</param>
        /// <param name="threadName">The name of the threads</param>
        /// <param name="maxThreads">The most threads to start</param>
        /// <param name="minimumIterationsPerThread">Fewer threads are started where each would run fewer iterations than this</param>
        /// <exception cref="Exception">The first exception that the body threw</exception>
        public static void RunForLoopInParallelUsingThreads(int iterations, Action<int> body, string threadName, int maxThreads, int minimumIterationsPerThread)
        {
            int numThreads = Math.Max(1, Math.Min(maxThreads, iterations / minimumIterationsPerThread));
            Exception firstException = null;

            var threads = Enumerable.Range(0, numThreads).Select(threadIndex => new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < iterations && Volatile.Read(ref firstException) == null; i++)
                    {
                        if (i % maxThreads % numThreads == threadIndex)
                        {
                            body(i);
                        }
                    }
                }
                catch (Exception e)
                {
                    Interlocked.CompareExchange(ref firstException, e, null);
                }
            }) { Name = threadName, IsBackground = true }).ToList();

            threads.ForEach(thread => thread.Start());
            threads.ForEach(thread => thread.Join());

            if (firstException != null)
            {
                ExceptionDispatchInfo.Capture(firstException).Throw();
            }
        }
    }
}
