using Logging.Models;
using System;
using System.Runtime.CompilerServices;

namespace Logging
{
    /// <summary>
    /// Handler for log events, which takes only the event arguments.
    /// </summary>
    public delegate void LogEventHandler(EventArgs args);
}
