/*
 * Formats a short description of the current thread for log lines, such as " 7 B/g:True Pool: True
 * " for pool thread 7, building the text under a static lock.
 */
using System.Threading;

namespace TcpCom
{
    public static class TCPUtils
    {
        private static object lockObj = new object();

        public static string ShowThreadInformationBrief()
        {
            string showThreadInformationBrief = null;
            Thread currentThread = Thread.CurrentThread;

            lock (lockObj)
            {
                showThreadInformationBrief = $" {currentThread.ManagedThreadId} B/g:{currentThread.IsBackground} "
                + $"Pool: {currentThread.IsThreadPoolThread} ";
            }

            return showThreadInformationBrief;
        }


    }
}
