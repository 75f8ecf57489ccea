/*
 * Creates unstarted threads after passing each to LanguageHelper.SetLanguageFromRegistry, and adds
 * an extension method for tasks.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GarroTia.RemotingSharedLib.Utils
{
    public static class ThreadHelper
    {
        public static Thread CreateThread(ThreadStart start)
        {
            var thread = new Thread(start);
            LanguageHelper.SetLanguageFromRegistry(thread);
            return thread;
        }

        public static Thread CreateThread(ParameterizedThreadStart start)
        {
            var thread = new Thread(start);
            LanguageHelper.SetLanguageFromRegistry(thread);
            return thread;
        }

        /// <summary>
        /// Empty body: the task is neither awaited nor observed.
        /// </summary>
        public static void IgnoreResult(this Task task)
        { }
    }
}
