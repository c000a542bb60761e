/*
 * Provides one shared logger, created on first use of Instance, that writes messages with a time
 * stamp to Trace output and drops any whose level is above Level.
 */
using System;
using System.Diagnostics;

namespace DorriRo_3.Utils
{
    public class Logger
    {
        public static Logger inst;
        public static Logger Instance
        {
            get
            {
                if (inst == null)
                    inst = new Logger();
                return inst;
            }
        }
        /// <summary>
        /// This is the limit checked by Log(int, string). At the default of 0 only level 0 messages
        /// pass, so Debug, which uses level 2, writes nothing.
        /// </summary>
        public int Level = 0;
        public void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.ff") + ": " + message);
        }
        public void Debug(string message)
        {
            Log(2, message);
        }
        public void Log(int level, string message)
        {
            if (level <= Level)
                Log(message);
        }
    }
}
