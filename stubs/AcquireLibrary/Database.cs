// Replacement for the data-management library that NeoAccess works through. The real library
// keeps its records in a SQL Server database; this one keeps them in memory, one store per
// connection string, shared by every DatabaseAccess made with that string.
using System.Collections.Concurrent;
using Acquire.Library.Automation;
using Acquire.Library.Mail;

namespace Acquire.Library.Database
{
    /// <summary>
    /// One database's records.
    /// </summary>
    class Store
    {
        public readonly object Lock = new object();
        public int NextId = 1;
        public readonly List<IJob> Jobs = new List<IJob>();
        public readonly List<JobRun> Runs = new List<JobRun>();
        public readonly List<MailTemplateModel> MailTemplates = new List<MailTemplateModel>();
        public readonly List<MailModel> MailQueue = new List<MailModel>();
        public readonly List<ICachedCompoundGroup> CachedGroups = new List<ICachedCompoundGroup>();
        public readonly List<LogEntry> Logs = new List<LogEntry>();
        public readonly Dictionary<string, object> Settings = new Dictionary<string, object>();
        public readonly Dictionary<int, (Integration.ImportSource Section, bool Processed)> HubSections = new Dictionary<int, (Integration.ImportSource, bool)>();
    }

    public class LogEntry
    {
        public DateTime Time { get; set; }
        public string Source { get; set; }
        public int LogType { get; set; }
        public string Message { get; set; }
        public string User { get; set; }
        public string Details { get; set; }
        public int ObjectId { get; set; }
    }

    /// <summary>
    /// Access to one database. A failed call leaves its reason in LastError; with no connection
    /// string every call fails.
    /// </summary>
    public class DatabaseAccess
    {
        static readonly ConcurrentDictionary<string, Store> Stores = new ConcurrentDictionary<string, Store>();
        readonly Store store;

        public DatabaseAccess(string connectionString)
        {
            ConnectionString = connectionString;
            if (!string.IsNullOrEmpty(connectionString))
                store = Stores.GetOrAdd(connectionString, s => new Store());
        }

        public string ConnectionString { get; }

        public string LastError { get; set; } = "";

        /// <summary>
        /// Runs an action on the store under its lock; without a database it records the failure
        /// and gives the default.
        /// </summary>
        internal T Use<T>(Func<Store, T> action, T failed = default)
        {
            if (store == null)
            {
                LastError = "No database connection";
                return failed;
            }
            lock (store.Lock)
                return action(store);
        }

        internal void Use(Action<Store> action) => Use(s => { action(s); return true; });

        internal static int NewId(Store s) => s.NextId++;

        /// <summary>
        /// Stores a record in place of the one with its id, or as a new record with a new id;
        /// returns its id.
        /// </summary>
        internal static int Upsert<T>(Store s, List<T> records, T record, int? id, Func<T, int?> idOf)
        {
            int at = id.HasValue ? records.FindIndex(r => idOf(r) == id) : -1;
            if (at >= 0)
                records[at] = record;
            else
            {
                records.Add(record);
                id = NewId(s);
            }
            return id.Value;
        }

        public void Save(IJob job) => Use(s =>
        {
            job.Id = Upsert(s, s.Jobs, job, job.Id, j => j.Id);
            foreach (var task in job.Tasks.Where(t => !t.Id.HasValue))
                task.Id = NewId(s);
        });

        public void Delete(IJob job) => Use(s =>
        {
            if (s.Jobs.RemoveAll(j => j.Id == job.Id) == 0)
                LastError = $"Job {job.Id} does not exist";
            s.Runs.RemoveAll(r => r.JobId == job.Id);
        });

        public void DeleteRun(int jobRunId) => Use(s =>
        {
            if (s.Runs.RemoveAll(r => r.JobRunId == jobRunId) == 0)
                LastError = $"Run {jobRunId} does not exist";
        });

        public void QueueMail(MailModel mail) => Use(s => s.MailQueue.Add(mail));

        public IEnumerable<MailModel> GetQueuedMail() => Use(s => s.MailQueue.ToList(), new List<MailModel>());

        public IEnumerable<MailTemplateModel> GetMailTemplates() => Use(s => s.MailTemplates.ToList(), new List<MailTemplateModel>());

        public void AddLog(string source, int logType, string message, string user, string details, int? jobId, int? taskId, int objectId) => Use(s =>
            s.Logs.Add(new LogEntry { Time = DateTime.Now, Source = source, LogType = logType, Message = message, User = user, Details = details, ObjectId = objectId }));

        public IEnumerable<LogEntry> GetLogs(string source) => Use(s => s.Logs.Where(l => l.Source == source).ToList(), new List<LogEntry>());

        /// <summary>
        /// Deletes the logs of one source written from 'from' (or ever) up to 'to'.
        /// </summary>
        public void DeleteOldLogs(DateTime? from, DateTime to, string source) => Use(s =>
            s.Logs.RemoveAll(l => l.Source == source && (!from.HasValue || l.Time >= from.Value) && l.Time <= to));
    }
}
