using System;

namespace Garlatix.BRARETECManagerPlus
{
    public static class DebugLog
    {
        /// <summary>
        /// Writes one line to the console. Without args the text is written as it is.
        /// </summary>
        public static void Output(string format, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? format : string.Format(format, args));
        }
    }
}
