// Replacement for the data-management library's usage tracking: each metric is appended as one
// tab-separated line to the tracker file named by the app setting TrackerPath.
using System.Configuration;
using Acquire.Library.Database;

namespace Acquire.Library.Tracking
{
    public enum MetricType { Count, MeasuredCount, Duration }

    public interface IMetric
    {
        string Name { get; }
        MetricType? MetricType { get; }
        string SessionId { get; }
        int? TimeElapsed { get; }
        string Payload { get; }
    }

    public class LoggingMetric
    {
        public LoggingMetric(IMetric metric)
        {
            Metric = metric;
        }

        public IMetric Metric { get; }
    }

    public class MetricManager : IDisposable
    {
        readonly string user;
        readonly string licenceId;

        public MetricManager(IDataStore dataStore, DatabaseAccess database, string user, string licenceId)
        {
            this.user = user;
            this.licenceId = licenceId;
        }

        /// <summary>
        /// Appends: time, name, type, session, user, licence id, time elapsed, payload.
        /// </summary>
        public void Record(LoggingMetric metric)
        {
            string path = ConfigurationManager.AppSettings["TrackerPath"];
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var m = metric.Metric;
            File.AppendAllText(path, string.Join("\t", DateTime.Now.ToString("s"), m.Name, m.MetricType, m.SessionId, user, licenceId, m.TimeElapsed, m.Payload) + Environment.NewLine);
        }

        public void Dispose()
        {
        }
    }
}
