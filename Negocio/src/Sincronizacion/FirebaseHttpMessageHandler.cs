using Firebase.Perf;
using Firebase.Perf.Metrics;

namespace Sincronizacion
{
    /// <summary>
    /// Measures the web service calls with Firebase Performance: one HTTP metric per request to
    /// the service URL (sizes sent and received) and one trace per named process.
    /// </summary>
    public class FirebaseHttpMessageHandler
    {
        public HttpMetric StartTrackingGetUrl(string pUrl, long pBytesEnviados)
        {
            HttpMetric oMetric = FirebasePerformance.Instance.NewHttpMetric(pUrl, FirebasePerformance.HttpMethod.Post);
            oMetric.SetRequestPayloadSize(pBytesEnviados);
            oMetric.Start();
            return oMetric;
        }

        public void StopTrackingGetUrl(HttpMetric pMetric, long pBytesRecibidos)
        {
            pMetric.SetResponsePayloadSize(pBytesRecibidos);
            pMetric.Stop();
        }

        public Trace StartTrackingProcess(string pNombre)
        {
            Trace oTrace = FirebasePerformance.Instance.NewTrace(pNombre);
            oTrace.Start();
            return oTrace;
        }
    }
}
