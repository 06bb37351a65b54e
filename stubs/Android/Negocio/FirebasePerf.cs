// Stands in for Firebase Performance Monitoring (Firebase.Perf) on the device: the traces and
// HTTP metrics the business layer starts and stops. Here they are kept in memory with their
// timings and sizes; nothing is sent anywhere.
using System;
using System.Collections.Generic;

namespace Firebase.Perf
{
    public partial class FirebasePerformance : Java.Lang.Object
    {
        public static FirebasePerformance Instance { get; } = new FirebasePerformance();

        /// <summary>Metrics and traces started on this device, in order.</summary>
        public List<Java.Lang.Object> Registro { get; } = new List<Java.Lang.Object>();

        public static partial class HttpMethod
        {
            public const string Post = "POST";
        }

        public Metrics.HttpMetric NewHttpMetric(string url, string httpMethod)
        {
            var metric = new Metrics.HttpMetric(url, httpMethod);
            lock (Registro) Registro.Add(metric);
            return metric;
        }

        public Metrics.Trace NewTrace(string traceName)
        {
            var trace = new Metrics.Trace(traceName);
            lock (Registro) Registro.Add(trace);
            return trace;
        }
    }
}

namespace Firebase.Perf.Metrics
{
    public partial class HttpMetric : Java.Lang.Object
    {
        public HttpMetric(string url, string httpMethod)
        {
            Url = url;
            Method = httpMethod;
        }

        public string Url { get; }
        public string Method { get; }
        public long RequestPayloadSize { get; private set; }
        public long ResponsePayloadSize { get; private set; }
        public DateTime? Inicio { get; private set; }
        public DateTime? Fin { get; private set; }

        public void SetRequestPayloadSize(long bytes) => RequestPayloadSize = bytes;
        public void SetResponsePayloadSize(long bytes) => ResponsePayloadSize = bytes;
        public void Start() => Inicio = DateTime.Now;
        public void Stop() => Fin = DateTime.Now;
    }

    public partial class Trace : Java.Lang.Object
    {
        public Trace(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public DateTime? Inicio { get; private set; }
        public DateTime? Fin { get; private set; }

        public void Start() => Inicio = DateTime.Now;
        public void Stop() => Fin = DateTime.Now;
    }
}
