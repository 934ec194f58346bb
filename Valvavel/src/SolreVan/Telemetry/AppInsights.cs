/*
 * Holds one process-wide Application Insights client. SetupTelemetry replaces it with a client for
 * the given key and switches the enabled flag, which starts false, to true.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Extensibility;

namespace SolreVan.Telemetry
{
    public class AppInsights
    {
        public static TelemetryClient AI;
        public static bool TelemetryEnabled = false;

        public static void SetupTelemetry(string instrumentationKey)
        {
            AI = new TelemetryClient(new TelemetryConfiguration { InstrumentationKey = instrumentationKey });
            TelemetryEnabled = true;
        }
    }
}
