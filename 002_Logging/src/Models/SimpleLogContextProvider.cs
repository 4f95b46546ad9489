/*
 * Keeps the current span wrapper in one static property, so every instance and every thread reads
 * and sets the same value.
 */
namespace Logging.Models
{
    public class SimpleLogContextProvider : LogContextProvider
    {
        static LogSpanWrapper? CurrentLogSpanWrapper { get; set; }

        public override LogSpanWrapper? GetCurrentSpanWrapper()
        {
            return SimpleLogContextProvider.CurrentLogSpanWrapper;
        }

        public override void SetCurrentSpanWrapper(LogSpanWrapper? spanWrapper)
        {
            SimpleLogContextProvider.CurrentLogSpanWrapper = spanWrapper;
        }
    }
}
