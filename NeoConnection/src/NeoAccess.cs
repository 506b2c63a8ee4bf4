/*
 * Wraps one session's access to a configuration database, to licensing and to several integration
 * services behind a single object with error dialogs that can be switched off. Connect builds a
 * SQL Server connection string from an ODBC data source or from an explicit server, and every job,
 * run, mail, caching, setting and integration call then opens its own DatabaseAccess on that
 * string. Licence calls all go through one static Authorise object, created lazily by
 * CreateLicenseAuthorise, so its login state is shared by every instance in the process. Bulk
 * imports and metrics keep long-lived helpers that stay in the instance until EndBulkImport or
 * CloseSession clears them. Most public methods catch exceptions and return a fallback value such
 * as null, false, -1 or an empty string, showing a message box only when IsSilent is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Configuration;
using System.Windows.Forms;

using Acquire.Library;
using Acquire.Library.Automation;
using Acquire.Library.Database;
using Acquire.Library.Tracking;
using Acquire.Library.Mail;
using Acquire.Library.Logging;
using Acquire.Reflex;
using Acquire.Library.Settings;
using Acquire.Library.Integration;
using Galsavex.Licensing;

namespace NeoConnection
{
    /// <summary>
    /// Holds per-instance connection state, but its product description, logging flag and licence
    /// authoriser are static and shared across all instances.
    /// </summary>
    public class NeoAccess
    {
        /// <summary>
        /// Static, so Init calls on different instances are serialised, while the initDone flag it
        /// guards is per instance.
        /// </summary>
        private static readonly object initLock = new object();

        /// <summary>
        /// Both version arguments go into the static product object, so the most recent constructor
        /// call sets them for every instance; gimSuiteVersion must parse as a Version or the
        /// constructor throws.
        /// </summary>
        public NeoAccess(string gimSuiteVersion, string acqversion)
        {
            product.Version = new Version(gimSuiteVersion);
            product.AcquireVersion = acqversion;
            // The static flag makes logging initialise once per process rather than once per
            // instance.
            if (!isLoggingInitialised)
            {
                Log.Initialise(product.Name, false);  
                isLoggingInitialised = true;
            }
            // A fresh GUID per instance tags every metric this object records.
            SessionId = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Runs its body once per instance under the shared lock and is called again at the start
        /// of Connect, GetServerLocation, RecordMetric and CreateConnectionString, so callers need
        /// not order it themselves.
        /// </summary>
        private void Init()
        {
            lock (initLock)
            {
                if (!initDone)
                {
                    // These values are written into AppSettings before any connection string or
                    // metric manager is created in this process.
                    ConfigurationManager.AppSettings["MetaSystemProvider"] = "SQLMetaSystem";
                    ConfigurationManager.AppSettings["ConfigurationConnectionType"] = "System.Data.SqlClient";

                    string username = "";
                    var currIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                    // A domain-qualified name such as DOMAIN\bob becomes "DOMAIN - bob", so the
                    // backslash does not act as a path separator in the log file name.
                    if (currIdentity != null) username = currIdentity.Name.Replace("\\", " - ");
                    ConfigurationManager.AppSettings["TrackerPath"] = Path.Combine(SystemInformation.DataFolder, "logs", username+ " - acQuire 4 - MetricLog -.txt");
                    ConfigurationManager.AppSettings["LicenceTrackerPath"] = Path.Combine(SystemInformation.DataFolder, "logs", @"acQuire 4 - Licence MetricLog -.txt");
                    initDone = true;
                }
            }
        }

        /// <summary>
        /// Clearing connectionString makes any later database call in this instance build a
        /// DatabaseAccess with a null string until Connect runs again; disposing the metric manager
        /// means RecordMetric creates a new one next time.
        /// </summary>
        public void CloseSession()
        {
            connectionString = null;
            if (metricManager != null)
            {
                metricManager.Dispose();
                metricManager = null;
            }
        }

        public bool IsSilent { get; set; }

        public string SessionId { get; set; }

        /// <summary>
        /// Write-only; the value is stored as text in AppSettings for the process, not on this
        /// instance.
        /// </summary>
        public static int CommandTimeout
        {
            set { ConfigurationManager.AppSettings["CommandTimeout"] = value.ToString(); }
        }

        /// <summary>
        /// Set only when CreateConnectionString fails, and never cleared afterwards, so it can
        /// still hold an earlier failure.
        /// </summary>
        public string ConnectionError { get; private set; }
        /// <summary>
        /// Reads the error of the bulk import in progress, and is empty when none has started or
        /// EndBulkImport has cleared it.
        /// </summary>
        public string BulkInsertError
        {
            get
            {
                if (bulkImport != null) return bulkImport.LastError;
                return "";
            }
        }

        /// <summary>
        /// Each read constructs a new DatabaseAccess on the current connection string, so no state
        /// carries over between uses.
        /// </summary>
        public DatabaseAccess AcquireLibraryDatabase
        {
            get
            {
                return new DatabaseAccess(connectionString);
            }
        }

        /// <summary>
        /// Static, so IsSilent does not apply here: any failure to build or send the test mail is
        /// shown in a message box and false is returned.
        /// </summary>
        public static bool TestMail(string servername, string fromemail, string username, string password, int portno, bool usessl, string toaddress)
        {
            try
            {
                var config = new MailConfigurationModel();
                config.MailServerName = servername;
                config.MailServerFromAddress = fromemail;
                config.MailServerUserName = username;
                config.MailServerPassword = password;
                config.MailServerPort = portno;
                config.MailServerUseSsl = usessl;
                var email = new MailModel(null)
                {
                    ToAddresses = toaddress,
                    Subject = "Test Email",
                    Body = "Email test successful"
                };
                MailHelper.Send(config, email);
                return true;
            }
            catch (Exception e) { MessageBox.Show(GetExceptionMessage(e)); }
            return false;
        }

        /// <summary>
        /// Builds the shared authoriser on first use; any failure yields "Unknown" instead of an
        /// exception.
        /// </summary>
        public string ComputerId
        {
            get
            {
                try
                {
                    CreateLicenseAuthorise();
                    return licenseAuthorise.ComputerId;
                }
                catch (Exception) { }

                return "Unknown";
            }
        }

        /// <summary>
        /// Returns an empty string when the authoriser cannot be created or the lookup throws.
        /// </summary>
        public string AvailableLicenceType
        {
            get
            {
                try
                {
                    CreateLicenseAuthorise();
                    return licenseAuthorise.AvailableLicenceType;
                }
                catch (Exception) { }
                return String.Empty;
            }
        }

        /// <summary>
        /// Also feeds the user licence id given to MetricManager when RecordMetric first creates
        /// it.
        /// </summary>
        public string UserLicenceId
        {
            get
            {
                try
                {
                    CreateLicenseAuthorise();
                    return licenseAuthorise.UserLicenceId;
                }
                catch (Exception) { }
                return String.Empty;
            }
        }

        /// <summary>
        /// Stores the credentials on the shared authoriser, which makes IsLicenceUserSet the
        /// condition LoginToLicenseServer checks first.
        /// </summary>
        public void SetLicenceLogin(string user, string password)
        {
            CreateLicenseAuthorise();
            licenseAuthorise.LicencingUser = user;
            licenseAuthorise.LicensingPassword = password;
        }

        public string GenerateLicenceRequest()
        {
            CreateLicenseAuthorise();
            return licenseAuthorise.GenerateLicenceRequest();
        }

        public static void InitialiseBrowser()
        {
            Authorise.InitialiseBrowser();
        }

        public static void ShutdownBrowser()
        {
            Authorise.ShutdownBrowser();
        }

        /// <summary>
        /// If credentials were already set on the authoriser this returns true without logging in
        /// and without setting licenceLoggedIn, so the stored-credential logins in other methods
        /// still run later.
        /// </summary>
        public bool LoginToLicenseServer(bool storedOnly, bool ignoreStored)
        {
            try
            {
                CreateLicenseAuthorise();
                if (licenseAuthorise.IsLicenceUserSet)
                {
                    return true;
                }

                // The flags pass through unchanged; elsewhere the class calls Login(true, false)
                // and Login(false, true) with this same parameter order.
                licenceLoggedIn = licenseAuthorise.Login(storedOnly, ignoreStored);
                return licenceLoggedIn;

            }
            catch (Exception ex)
            {
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
            }
            return false;
        }

        /// <summary>
        /// A failure is only routed to HandleInvalidToken, which acts solely on a 403 message when
        /// not silent; anything else is dropped.
        /// </summary>
        public void RefreshLicence()
        {
            try
            {
                CreateLicenseAuthorise();
                licenseAuthorise.RefreshAccess();
            }
            catch (Exception ex)
            {
                HandleInvalidToken(ex);
            }
        }

        /// <summary>
        /// Tries a Login(true, false) only when this instance has not yet logged in, then asks for
        /// the licence with the last flag false, unlike GetCheckoutLicence which passes true;
        /// returns null after any exception.
        /// </summary>
        public string HasAvailableLicence(string licenceType)
        {
            try
            {
                CreateLicenseAuthorise();
                if (!licenceLoggedIn)
                {
                    licenceLoggedIn = licenseAuthorise.Login(true, false);
                }

                return licenseAuthorise.HasAvailableLicence(licenceType, false, product.Version, false);
            }
            catch (Exception ex)
            {
                HandleInvalidToken(ex);
            }
            return null;
        }

        public string GetLicenceError()
        {
            CreateLicenseAuthorise();
            return licenseAuthorise.LicenceError;
        }

        public bool IsLicenceValid(string licenceId)
        {
            CreateLicenseAuthorise();
            return licenseAuthorise.IsLicenceValid(licenceId);
        }

        /// <summary>
        /// Short-circuits, so IsCheckedOut on the authoriser is reached only for a licence
        /// IsLicenceValid accepted, and IsLicenceValid has already created the authoriser.
        /// </summary>
        public bool IsCheckedOut(string licenceId)
        {
            return IsLicenceValid(licenceId) && licenseAuthorise.IsCheckedOut(licenceId);
        }

        public int RemainingTime(string licenceId)
        {
            CreateLicenseAuthorise();
            return licenseAuthorise.RemainingTime(licenceId);
        }

        public DateTime? ExpiryTime(string licenceId)
        {
            CreateLicenseAuthorise();
            return licenseAuthorise.ExpiryTime(licenceId);
        }

        public void DropAuthorisation()
        {
            try
            {
                CreateLicenseAuthorise();
                licenseAuthorise.DropAuthorisation();
            }
            catch (Exception ex)
            {
                HandleInvalidToken(ex);
            }
        }

        /// <summary>
        /// When the exception chain mentions that the remote name could not be resolved, returns
        /// "Not Connected" so callers can tell a network failure from other failures, which return
        /// an empty string.
        /// </summary>
        public string RequestLicence(string licenceType, bool consume)
        {
            try
            {
                CreateLicenseAuthorise();
                return licenseAuthorise.RequestLicence(licenceType, consume, product.Version);
            }
            catch (Exception ex)
            {
                // The message is taken before HandleInvalidToken, and covers inner exceptions too,
                // because GetExceptionMessage joins the whole chain.
                var exmsg = GetExceptionMessage(ex);
                HandleInvalidToken(ex);
                if (exmsg.Contains("The remote name could not be resolved"))
                {
                    return "Not Connected";
                }
            }
            return string.Empty;
        }

        public string GetCheckoutLicence(string licenceType)
        {
            try
            {
                CreateLicenseAuthorise();
                return licenseAuthorise.HasAvailableLicence(licenceType, false, product.Version, true);
            }
            catch (Exception ex)
            {
                HandleInvalidToken(ex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Logs in with Login(false, true) if this instance is not yet logged in, then checks out
        /// for the given number of days against the product version.
        /// </summary>
        public string CheckoutLicence(string licenceType, int days)
        {
            try
            {
                CreateLicenseAuthorise();
                if (!licenceLoggedIn)
                {
                    licenceLoggedIn = licenseAuthorise.Login(false, true);
                }
                return licenseAuthorise.CheckoutLicence(licenceType, days, product.Version);
            }
            catch (Exception ex)
            {
                // The error is shown before the 403 handling, so a user may see the failure and
                // then a fresh login prompt.
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
                HandleInvalidToken(ex);
            }
            return string.Empty;
        }

        public bool InstallLicence(string licensedata)
        {
            try
            {
                CreateLicenseAuthorise();
                return licenseAuthorise.InstallLicence(licensedata); 
            }
            catch (Exception ex)
            {
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
                HandleInvalidToken(ex);
            }

            return false;
        }

        /// <summary>
        /// Escalates login: the Login(true, false) form first, then Login(false, true) if that
        /// fails, and returns false if both fail. A 403 when not silent skips the dialog and
        /// triggers one retry with a fresh Login(false, true).
        /// </summary>
        public bool ReleaseCheckedOutLicence()
        {
            var retryRelease = false;
            try
            {
                CreateLicenseAuthorise();

                if (!licenceLoggedIn)
                {
                    licenceLoggedIn = licenseAuthorise.Login(true, false);
                }

                if (!licenceLoggedIn)
                {
                    licenceLoggedIn = licenseAuthorise.Login(false, true);
                }

                if (licenceLoggedIn)
                {
                    return licenseAuthorise.ReleaseCheckedOutLicence();
                }
            }
            catch (Exception ex)
            {
                // In silent mode no retry happens, and the method falls through to false.
                if(!IsSilent)
                {
                    if(GetExceptionMessage(ex).Contains("403"))
                    {
                        retryRelease = true;
                    }
                    else
                    {
                        MessageBox.Show(GetExceptionMessage(ex));
                    }
                }
            }
            if(retryRelease)
            {
                try
                {
                    licenceLoggedIn = licenseAuthorise.Login(false, true);
                    if (licenceLoggedIn)
                    {
                        return licenseAuthorise.ReleaseCheckedOutLicence();
                    }
                }
                catch(Exception ex)
                {
                    var exmess = GetExceptionMessage(ex);
                    // A second 403 means the new login also lacks rights, so the raw text is
                    // replaced with a readable message.
                    if(exmess.Contains("403"))
                    {
                        exmess = "The logged in user is not authorised to release the checked out licence!";
                    }
                    MessageBox.Show(exmess);
                }
            }

            return false;
        }

        /// <summary>
        /// A licence the authoriser reports as checked out returns true without any server call, so
        /// only ordinary consumptions are released here.
        /// </summary>
        public bool ReleaseLicence(string consumptionId)
        {
            try
            {
                CreateLicenseAuthorise();

                if (!licenseAuthorise.IsCheckedOut(consumptionId))
                {
                    if (!licenceLoggedIn)
                    {
                        licenceLoggedIn = licenseAuthorise.Login(true, false);
                    }

                    if (licenceLoggedIn)
                    {
                        return licenseAuthorise.ReleaseLicence(consumptionId);
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                if (!IsSilent)
                {
                    HandleInvalidToken(ex);
                }
            }
            return false;
        }

        /// <summary>
        /// Always returns true; a failure while building the string leaves an empty connection
        /// string and sets ConnectionError, so callers must check that instead. The user name is
        /// kept for metrics.
        /// </summary>
        public bool Connect(string dataStoreName, 
                            bool isTrusted, 
                            string  userName, 
                            string password, 
                            string server, 
                            string database)
        {
            Init();

            // Reloads the ODBC data source list from the registry on every connect, so newly added
            // data sources are picked up.
            CreateOdbcDataStores();
            //Create the connection string from the passed info
            connectionString = CreateConnectionString(dataStoreName, isTrusted, userName, password, server, database);
            connectedUser = userName;
            return true;
        }

        /// <summary>
        /// Filled only by CreateOdbcDataStores, so it stays empty until the first Connect.
        /// </summary>
        List<IDataStore> dataStores = new List<IDataStore>();
        internal void CreateOdbcDataStores()
        {
            dataStores.Clear();
            // User entries are added before system entries, so when both hold the same name
            // (case-insensitively) the First lookup in CreateConnectionString picks the user one.
            dataStores.AddRange(DataStore.CreateOdbcDataStores(Registry.CurrentUser, "User", Environment.Is64BitProcess));
            dataStores.AddRange(DataStore.CreateOdbcDataStores(Registry.LocalMachine, "System", Environment.Is64BitProcess));
        }

        /// <summary>
        /// Searches the list loaded by the last Connect; before any Connect it is empty and the
        /// result is null, as it is for an empty name or an unknown data source.
        /// </summary>
        public string GetServerLocation(string datastoreName)
        {
            Init();

            if (!string.IsNullOrEmpty(datastoreName))
            {
                try
                {
                    var ds = dataStores.FirstOrDefault(a => string.Equals(a.Name, datastoreName, StringComparison.CurrentCultureIgnoreCase)); 
                    if (ds != null)
                    {
                        return ds.Location;
                    }
                }
                catch (Exception) { }
            }
            return null;
        }

        public bool AddDataStoretoConfigDatabase(string userName, string name, string description, string connectionstring)
        {
            return false;
        }

        /// <summary>
        /// Queues the mail in the database rather than sending it, and returns true unless
        /// QueueMail throws, which reaches the caller uncaught.
        /// </summary>
        public bool SendEmail(Acquire.Library.Mail.MailModel email)
        {
            AcquireLibraryDatabase.QueueMail(email);
            return true;
        }

        public IEnumerable<MailTemplateModel> GetMailTemplates()
        {
            try
            {
                return AcquireLibraryDatabase.GetMailTemplates();
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }



        /// <summary>
        /// Loads all templates and filters in memory; any exception, including one from a template
        /// with no id, gives null.
        /// </summary>
        public MailTemplateModel GetMailTemplate(int id)
        {
            try
            {
                var templates = GetMailTemplates();
                if (templates != null)
                {
                    return templates.Where(a => a.MailTemplateId.Value == id).FirstOrDefault();
                }
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        /// <summary>
        /// Saving does not hand back the id, so the templates are reloaded and the first one whose
        /// name equals the saved name supplies it; a missing match or missing id gives -1, and with
        /// duplicate names the first in load order wins.
        /// </summary>
        public int SaveMailTemplate(MailTemplateModel mm)
        {
            try
            {
                mm.Save(AcquireLibraryDatabase);
                var templates = GetMailTemplates();
                if (templates != null)
                {
                    var template = templates.Where(a => a.Name == mm.Name).FirstOrDefault();
                    if (template != null)
                    {
                        return template.MailTemplateId.HasValue ? template.MailTemplateId.Value : -1;
                    }
                }
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return -1;
        }

        /// <summary>
        /// Looks the template up by id among freshly loaded templates, so an unknown id returns
        /// false without touching the database.
        /// </summary>
        public bool DeleteMailTemplate(int id)
        {
            try
            {
                var templates = GetMailTemplates();
                if (templates != null)
                {
                    var template = templates.Where(a => a.MailTemplateId == id).FirstOrDefault();
                    if (template != null)
                    {
                        template.Delete(AcquireLibraryDatabase);
                        return true;
                    }
                }
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return false;
        }

        /// <summary>
        /// Replaces the cached jobs field on every call; if loading throws, the field keeps the
        /// empty list created first and an empty list is returned. ToList hands the caller a
        /// separate list.
        /// </summary>
        public List<IJob> GetJobs()
        {
            jobs = new List<IJob>();
            var locDBa = new DatabaseAccess(connectionString);
            JobLoader jobLoader = new JobLoader(dataStore, locDBa);
            try
            {
			    jobs = jobLoader.Load();

                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return jobs.ToList();
        }

        /// <summary>
        /// Reloads every job to find one; an empty load returns null, as does an id with no match.
        /// </summary>
        public IJob GetJob(int id)
        {
            var jbs = GetJobs();
            if (jbs.Count == 0)
                return null;
            else
                return jbs.Where(a => a.Id.Value == id).FirstOrDefault();
        }

        /// <summary>
        /// Success is judged only by LastError being empty after the delete, not by the call
        /// returning normally.
        /// </summary>
        public bool DeleteJob(IJob job)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                locDBa.Delete(job);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                return string.IsNullOrEmpty(locDBa.LastError);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return false;
        }

        /// <summary>
        /// Only a run that is active and still Queued is removed; a running or finished run is left
        /// alone.
        /// </summary>
        public void DeleteQueuedRun(int jobId)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);

                var run = JobRun.LoadActiveRun(jobId, locDBa);
                if (run != null)
                {
                    if (run.JobRunId.HasValue && run.Status == Job.Status.Queued)
                    {
                        locDBa.DeleteRun(run.JobRunId.Value);
                    }
                }

                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
        }

        /// <summary>
        /// Returns the id the save assigned to the job, or -1 when the job still has none or the
        /// save threw.
        /// </summary>
        public int SaveJob(IJob job)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                locDBa.Save(job);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);

                if (job.Id.HasValue)
                    return job.Id.Value;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return -1;
        }

        /// <summary>
        /// Adds the log entry to the named task of the job's active run. The default taskStatus of
        /// -1 leaves the status unchanged; 0 or more is cast straight to the task status enum. No
        /// active run gives false, and a task id missing from the run makes First throw, which is
        /// caught and also gives false.
        /// </summary>
        public bool AddTaskLog(int taskid, int jobid, string key, string logmsg, int taskStatus = -1)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                JobRun jbrun = JobRun.LoadActiveRun(jobid, locDBa);
                if (jbrun != null)
                {
                    TaskRun tkrun = jbrun.TaskRuns.First(o => o.TaskId == taskid);
                    tkrun.DetailedTaskLogs.Add(key, logmsg);
                    if (taskStatus >= 0)
                        tkrun.Status = (AcquireJobTask.Status)taskStatus;
                    jbrun.Save();

                    if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                    return true;
                }
                else
                {
                    if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                }
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return false;
        }

        public bool InsertJobRunLog(string jobName, int jobId, string details, DateTime? logTime)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                var jbr = new JobRun(jobId, locDBa);
            }
            catch (Exception ex)
            {
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
            }
            return false;
        }

        /// <summary>
        /// Exceptions are not caught here. The active run, if any, is appended after the stored
        /// history; LastError is shown only when no active run was found.
        /// </summary>
        public IList<JobRun> LoadRunHistory(int? jobId,
                                                 DateTime? from = null,
                                                 DateTime? to = null)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            var history = JobRun.LoadHistory(jobId,
                          locDBa,
                          from,
                          to);
            var runningRun = JobRun.LoadActiveRun(jobId,
                          locDBa);
            if (runningRun != null) history.Add(runningRun);
            else
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            return history;
        }

        public void DeleteRunHistory(int? jobId,
                                          DateTime? from = null,
                                          DateTime? to = null)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            JobRun.DeleteRunHistory(jobId,
                          locDBa,
                          from,
                          to);
        }

        public void DeleteCachingHistory(DateTime? from = null, DateTime? to = null)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            // A null upper bound becomes the current time, so by default everything up to now in
            // the range is deleted for the caching log type.
            locDBa.DeleteOldLogs(from, to==null? DateTime.Now : to.Value, CachedCompoundGroup.LogTypeName);
        }

        /// <summary>
        /// Uses the dataStore chosen by the last CreateConnectionString, which may be null when the
        /// server was given directly.
        /// </summary>
        public ICachedCompoundGroup GetCachedGroup(int id)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                CachedCompoundGroupLoader loader = new CachedCompoundGroupLoader(dataStore, locDBa);
                var group = loader.Load(id);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                return group;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        public IEnumerable<ICachedCompoundGroup> GetCachedGroups()
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                CachedCompoundGroupLoader loader = new CachedCompoundGroupLoader(dataStore, locDBa);
                var groups = loader.Load();
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                return groups;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        /// <summary>
        /// When GetCachedGroups returns null the FirstOrDefault throws, and that is caught to give
        /// null as well.
        /// </summary>
        public ICachedCompoundGroup GetCachedGroup(string label)
        {
            try
            {
                var groups = GetCachedGroups();
                return groups.FirstOrDefault(g => g.Label == label);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        /// <summary>
        /// A negative id skips the id search, so the label alone decides; for example id -1 with
        /// label "Daily" returns the first group labelled "Daily". A non-negative id with no match
        /// also falls back to the label.
        /// </summary>
        public ICachedCompoundGroup GetCachedGroup(int id, string label)
        {
            try
            {
                var groups = GetCachedGroups();
                ICachedCompoundGroup group = null;
                if (id >= 0)
                {
                    group = groups.FirstOrDefault(g => g.Id.HasValue && g.Id is int && g.Id.Value == id);
                }

                if (group == null)
                {
                    group = groups.FirstOrDefault(g => g.Label == label);
                }

                return group;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        /// <summary>
        /// The group is bound to this session's data store and a new DatabaseAccess before saving,
        /// so it does not need to carry them in; returns the saved id, or -1 on an exception.
        /// </summary>
        public int SaveCachedCompoundGroup(ICachedCompoundGroup group)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                group.DataStore = dataStore;
                group.DataAccessProvider = locDBa;
                group.Save();
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
                return group.Id.Value;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return -1;
        }

        /// <summary>
        /// Returns false only when an exception is thrown; a non-empty LastError is shown but the
        /// method still returns true.
        /// </summary>
        public bool DeleteCachedGroup(ICachedCompoundGroup group)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                group.DataStore = dataStore;
                group.DataAccessProvider = locDBa;
                group.Delete();
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex)
            {
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
                return false;
            }
            return true;
        }

        public void InsertCachingLog(int logType, string message, string details, int id)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                // Writes under the fixed category "Caching" with an empty source and no job or run
                // ids, attaching the given id.
                locDBa.AddLog("Caching", logType, message, String.Empty, details, null, null, id);
            }
            catch (Exception ex)
            {
                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
            }
        }


        /// <summary>
        /// Reads the current key first so it can be restored, then saves the new key and
        /// immediately pulls the latest integration data with it. If the save or the pull throws, a
        /// non-empty old key is written back; when there was no earlier key the new one stays
        /// saved.
        /// </summary>
        public bool SetIntegrationKey(string integrationType, string keyValue)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            var oldkey = GetIntegrationKey(integrationType);
            // GetIntegrationKey returns an empty string for a missing key, but the `as string`
            // cast there can yield null, so both become empty here.
            if (oldkey == null) oldkey = string.Empty;

            var settings = new DatabaseSettings(locDBa, false, true);
            var skey = new Setting(integrationType, "IntegrationKey", SettingScope.Database, SettingScope.System);

            try
            {
                settings.SetSetting(skey, keyValue);
                settings.Save();
                new ReflexIntegration().SaveLatestData(locDBa);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex)
            {
                // roll back settings
                if (!string.IsNullOrEmpty(oldkey))
                {
                    settings.SetSetting(skey, oldkey);
                    settings.Save();
                }

                if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns an empty string when the key is missing or reading fails, and null when the
        /// stored value is not a string.
        /// </summary>
        public string GetIntegrationKey(string integrationType)
        {
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                var settings = new DatabaseSettings(locDBa, false, true);
                object settingValue;
                var skey = new Setting(integrationType, "IntegrationKey", SettingScope.Database, SettingScope.System);
		        if (settings.TryGetSetting(skey, out settingValue))
                {
                    return settingValue as string;
                }
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return "";
        }

        /// <summary>
        /// Builds a throwaway source with an empty section map and lets AutoConfigure fill it in;
        /// null after a failure.
        /// </summary>
        public ReflexJsonImportSource GetReflexImportDefinition()
        {
            try
            {
                var source = new ReflexJsonImportSource("test", new Dictionary<int, ReflexIntegrationSectionTypes>());
                source.AutoConfigure();
                return source;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        /// <summary>
        /// The progress form exists even in silent mode, so the progress callback always has a
        /// target; it is only shown and hidden when not silent, and is disposed either way.
        /// </summary>
        public void LoadNewDataFromReflex()
        {
            MessageForm msgForm = new MessageForm();
            if (!IsSilent)
            {
                msgForm.DisplayText = "Loading the new data from the IMDEXHUB-IQ";
                msgForm.Show();
            }
            DatabaseAccess locDBa = new DatabaseAccess(connectionString);
            try
            {
                Action<string> progressAction = (string status) =>
                {
                    msgForm.DisplayText = status;
                };
                new ReflexIntegration().SaveLatestData(locDBa, progressAction);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            if (!IsSilent)
            {
                msgForm.Hide();
            }
            msgForm.Dispose();
        }

        /// <summary>
        /// With loadnew true, fresh data is saved before the import definition is read, so the
        /// definition reflects it; null after a failure.
        /// </summary>
        public ImportDefinition ReflexImport(bool loadnew)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                var reflex = new ReflexIntegration();
                if (loadnew)
                {
                    reflex.SaveLatestData(locDBa);
                }
                var def = reflex.GetIntegrationImportDefinition(locDBa);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);

                return def;
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
            return null;
        }

        public void SetReflexSectionsAsProcessed(System.Collections.Generic.ICollection<int> sections)
        {
            try
            {
                DatabaseAccess locDBa = new DatabaseAccess(connectionString);
                var reflex = new ReflexIntegration();
                reflex.SetSectionsAsProcessed(locDBa, sections);
                if (!IsSilent && !string.IsNullOrEmpty(locDBa.LastError)) MessageBox.Show(locDBa.LastError);
            }
            catch (Exception ex) { if (!IsSilent) MessageBox.Show(GetExceptionMessage(ex)); }
        }

        /// <summary>
        /// The first call creates the BulkImport, and later calls reuse it until EndBulkImport. It
        /// takes the separate bulk connection string when SetBulkImportConnection set one,
        /// otherwise the main one, and IsSilent is captured only at creation.
        /// </summary>
        public bool InsertBulkData(string destinationTableName, List<NeoFieldDefinition> fields, DataTable insertData)
        {
            if (bulkImport == null)
            {
                bulkImport = new BulkImport();
                bulkImport.ConnectionString = string.IsNullOrEmpty(bulkImportConnectionString) ? connectionString : bulkImportConnectionString;
                bulkImport.Silent = IsSilent;
            }
            return bulkImport.InsertData(destinationTableName, fields, insertData);
        }

        /// <summary>
        /// Commits or rolls back depending on commit, then forces a blocking full collection to
        /// release the loaded data before dropping the importer so the next insert starts afresh.
        /// Returns false when no import was in progress.
        /// </summary>
        public bool EndBulkImport(bool commit)
        {
            if (bulkImport != null)
            {
                var b = bulkImport.EndTransaction(commit);
                GC.Collect(2, GCCollectionMode.Forced, true);
                bulkImport = null;
                return b;
            }
            return false;
        }

        /// <summary>
        /// Goes through CreateConnectionString, so it also replaces the shared dataStore field that
        /// jobs, caching and metrics use.
        /// </summary>
        public void SetBulkImportConnection(string dataStoreName,
                                          bool isTrusted,
                                          string userName,
                                          string password,
                                          string server,
                                          string database)
        {
            bulkImportConnectionString = CreateConnectionString(dataStoreName, isTrusted, userName, password, server, database);
        }

        /// <summary>
        /// TimeElapsed is taken out as an integer, and every other pair goes into a flat JSON-style
        /// object of strings. For example {"A":"1","TimeElapsed":"50","B":"x"} gives TimeElapsed 50
        /// and payload {"A":"1","B":"x"}, while an empty dictionary gives {}. A non-numeric
        /// TimeElapsed makes Int32.Parse throw out of this method.
        /// </summary>
        public void RecordMetric(string name, Dictionary<string, string> records)
        {
            Init();

            AcquireMetric gimmetric = new AcquireMetric { Name = name, SessionId = SessionId, MetricType = Acquire.Library.Tracking.MetricType.MeasuredCount};

            string value = "{";
            foreach(var rec in records)
            {
                if (rec.Key == "TimeElapsed") gimmetric.TimeElapsed = Int32.Parse(rec.Value);
                else
                {
                    // The comma goes before every pair after the first, detected by the text still
                    // being just the opening brace.
                    if (value != "{") value += ",";
                    value += "\"" + rec.Key + "\":\"" + rec.Value + "\"";
                }
            }
            value += "}";
            gimmetric.Payload = value;

            // The manager is created once with the connection, user and licence id current at that
            // moment, and kept until CloseSession disposes it.
            if (metricManager == null)
            {
                metricManager = new MetricManager(dataStore, new DatabaseAccess(connectionString), connectedUser, UserLicenceId);
            }

            metricManager.Record(new LoggingMetric(gimmetric));
        }

        /// <summary>
        /// Looks up an ODBC data source by name (case-insensitively) whenever a name is given, or
        /// when the database is empty. If none matches, First throws, the exception is swallowed,
        /// and dataStore stays null, so the explicit server is used. For example name "Prod" with a
        /// matching data source uses its location and ignores server.
        /// </summary>
        private string CreateConnectionString(string dataStoreName,
                                          bool isTrusted,
                                          string userName,
                                          string password,
                                          string server,
                                          string database)
        {
            Init();

            // Reset first so a previous connection's data store never leaks into this one.
            dataStore = null;
            if (!string.IsNullOrEmpty(dataStoreName) || string.IsNullOrEmpty(database))
            {
		        try
                {
                    dataStore = dataStores.First(a => string.Equals(a.Name, dataStoreName, StringComparison.CurrentCultureIgnoreCase));
                }
                catch (Exception )
                {}
            }

            //Create or set the Datastore  
            try
            {
                //Create a SqlServer connection string for this datastore, database, username and password
                SqlConnectionStringBuilder connstr = new SqlConnectionStringBuilder();
                connstr.DataSource = dataStore == null ? server : dataStore.Location; 
                connstr.InitialCatalog = database;
                connstr.IntegratedSecurity = isTrusted;
                connstr.UserID = userName;
                connstr.Password = password;
                // Multiple active result sets let one connection keep several readers open at
                // once.
                connstr.MultipleActiveResultSets = true;
                if (String.IsNullOrEmpty(dataStoreName)) dataStoreName = "SqlServer2005";
                return connstr.ToString();
            }
            catch (Exception ex)
            {
                // A builder failure returns an empty string and records the message for callers of
                // Connect to read.
                ConnectionError = ex.Message;
                return "";
            }
        }

        public static string Encrypt(string txt)
        {
            return SystemConfigSettings.StringCipher.Encrypt(txt);
        }

        /// <summary>
        /// If decryption throws, the input comes back unchanged, so text that was never encrypted
        /// passes through as-is.
        /// </summary>
        public static string Decrypt(string txt)
        {
            string dec = txt;
            try
            {
                dec = SystemConfigSettings.StringCipher.Decrypt(txt);
            }
            catch (Exception)
            {
            }

            return dec;
        }

        /// <summary>
        /// A missing key yields null from the AppSettings indexer; the empty string is returned
        /// only when reading throws.
        /// </summary>
        public static string GetAppSetting(string settingName)
        {
            try
            {
                return ConfigurationManager.AppSettings[settingName];
            }
            catch (Exception ){}

            return "";
        }

        /// <summary>
        /// Returns an empty string when the file has no such setting or cannot be read.
        /// </summary>
        public static string GetConfigurationConnection(string configFilePath)
        {
            try
            {
                string connection;
                if (new SystemConfigSettings(configFilePath).TryGetSetting(SystemConfigSettings.ConfigurationConnectionSetting, out connection))
                {
                    return connection;
                }
            }
            catch (Exception ) {}

            return "";
        }

        /// <summary>
        /// Any failure to load or save the file is swallowed, so callers get no sign that it did
        /// not persist.
        /// </summary>
        public static void SetConfigurationConnection(string conn, string configFilePath)
        {
            try
            {
                var settings = new SystemConfigSettings(configFilePath);
                settings.SetSetting(SystemConfigSettings.ConfigurationConnectionSetting, conn);
                settings.Save();
            }
            catch (Exception ){}
        }

        /// <summary>
        /// Because the field is static, the first instance to call this fixes the version for the
        /// authoriser; later instances with another version reuse it unchanged.
        /// </summary>
        private void CreateLicenseAuthorise()
        {
            if (licenseAuthorise == null)
            {
                licenseAuthorise = new Authorise { Version = product.AcquireVersion};
            }
        }

        /// <summary>
        /// Only a message chain containing "403" when not silent forces a new Login(false, true);
        /// every other exception is ignored here. It assumes the caller has already created the
        /// authoriser.
        /// </summary>
        private void HandleInvalidToken(Exception ex)
        {
            if (!IsSilent && GetExceptionMessage(ex).Contains("403"))
            {
                try
                {
                    licenceLoggedIn = licenseAuthorise.Login(false, true);
                }
                catch (Exception tokenEx) { MessageBox.Show(GetExceptionMessage(tokenEx)); }
            }
        }

        /// <summary>
        /// Null until Connect and again after CloseSession; every database method builds its
        /// DatabaseAccess from it.
        /// </summary>
        string connectionString;
        string bulkImportConnectionString;
        BulkImport bulkImport = null;
        /// <summary>
        /// Chosen by CreateConnectionString and null when no ODBC data source matched.
        /// </summary>
        IDataStore dataStore;
        private IEnumerable<IJob> jobs;
        private bool initDone = false;
        private string connectedUser;

        static bool isLoggingInitialised = false;
        static AcquireProduct product = new AcquireProduct();

        private MetricManager metricManager = null;
        private static Authorise licenseAuthorise;
        /// <summary>
        /// Per instance, even though the authoriser it describes is shared, so another instance may
        /// log in again.
        /// </summary>
        private bool licenceLoggedIn = false;

        /// <summary>
        /// Joins the message of each exception in the inner chain with a line break; for example an
        /// outer "Save failed" wrapping "403 Forbidden" gives "Save failed\r\n403 Forbidden", which
        /// is why the 403 checks see inner causes.
        /// </summary>
        private static string GetExceptionMessage(Exception ex)
        {
            var s = ex.Message;
            if (ex.InnerException != null)
                return s + "\r\n" + GetExceptionMessage(ex.InnerException);
            return s;
        }
    }
}
