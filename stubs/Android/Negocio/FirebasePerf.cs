// Stands in for Firebase Performance Monitoring (Firebase.Perf) on the device: the traces and
// HTTP metrics the business layer starts and stops. Here nothing is measured or sent anywhere.

namespace Firebase.Perf
{
    public partial class FirebasePerformance : Java.Lang.Object
    {
        public static FirebasePerformance Instance { get; } = new FirebasePerformance();

        public static partial class HttpMethod
        {
            public const string Post = "POST";
        }

        public Metrics.HttpMetric NewHttpMetric(string url, string httpMethod)
        {
            return new Metrics.HttpMetric();
        }

        public Metrics.Trace NewTrace(string traceName)
        {
            return new Metrics.Trace();
        }
    }
}

namespace Firebase.Perf.Metrics
{
    public partial class HttpMetric : Java.Lang.Object
    {
        public void SetRequestPayloadSize(long bytes) { }
        public void SetResponsePayloadSize(long bytes) { }
        public void Start() { }
        public void Stop() { }
    }

    public partial class Trace : Java.Lang.Object
    {
        public void Start() { }
        public void Stop() { }
    }
}
