/*
 * Carries one log entry (level, time, route and text) from Log.WriteLine through Trace.Write to
 * the listeners.
 */
using System;
using System.Diagnostics;

namespace Logging.Models
{
    public class LogMessage
    {
        public TraceLevel Level { get; set; }
        
        public DateTime Date { get; set; }

        public string? Route { get; set; }

        public string? Message { get; set; }

    }
}
