/*
 * Keeps one static map from int process id to CancellationTokenSource, shared by the whole
 * application.
 */
using System.Collections.Generic;
using System.Threading;


namespace Master.Processes
{
    public static class ProcessResources
    {
        public static Dictionary<int, CancellationTokenSource> processesCancellationTokens = new Dictionary<int, CancellationTokenSource>();
    }
}
