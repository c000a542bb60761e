/*
 * Writes timestamped lines to the trace listeners through one lazily created shared instance, and
 * drops leveled messages above Level.
 */
using System;
using System.Diagnostics;

namespace NewsMaker2.Models
{
    public class Logger
    {
        public static Logger inst;

        /// <summary>
        /// Starts at 0, so Debug messages, which use level 2, appear only once Level is set to 2 or
        /// higher.
        /// </summary>
        public int Level;

        public static Logger Instance
        {
            get
            {
                if (inst == null)
                {
                    inst = new Logger();
                }

                return inst;
            }
        }

        public void Log( string message )
        {
            Trace.WriteLine(DateTime.Now.ToString("HH:mm:ss.ff") + ": "+message);
        }

        public void Debug( string message )
        {
            Log(2, message);
        }

        public void Log(int level, string message)
        {
            if (level <= Level)
            {
                Log(message);
            }
        }
    }
}
