/*
 * Passes a trace context to the native library's PropagateContext.
 */
namespace Evtetix.Cvb.Telemetry
{
    public static class Telemetry
    {
        public static void PropagateContext(Context context)
        {
            TelemetryLib.PropagateContext(ref context);
        }
    }
}
