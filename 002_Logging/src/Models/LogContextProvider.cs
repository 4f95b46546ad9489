/*
 * Abstract store for the current span wrapper, which Log reads and replaces.
 */
namespace Logging.Models
{
    public abstract class LogContextProvider
    {
        public abstract LogSpanWrapper? GetCurrentSpanWrapper();

        public abstract void SetCurrentSpanWrapper(LogSpanWrapper? spanWrapper);
    }
}
