/*
 * Exposes a flat set of entry points over an untyped native link handle. AcqNeoCreateLink
 * allocates and constructs the link object, AcqNeoCloseLink destroys and frees it, and most Acq*
 * methods in between cast the handle back and forward to the matching Link* routine. Every
 * handle-taking wrapper checks for a null handle first, then either does nothing or returns a
 * neutral value (false, null, -1 or 0). The AcqNeoDelete* methods release native arrays and
 * structures produced by these calls, and several of them null the caller's pointer so that a
 * repeated delete does nothing. The remaining helpers count enumerator items, read the leading
 * bytes of a boxed value as a primitive, or forward static calls to Neo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Acquire.Library;
using Acquire.Library.Automation;
using Acquire.Library.Mail;
using NeoConnection;

internal partial class Module1
{
    /// <summary>
    /// Allocates an 8-byte native block, constructs the link in it, and returns the pointer as an
    /// opaque handle; that handle is what every other handle-taking method here expects and what
    /// AcqNeoCloseLink finally releases.
    /// </summary>
    internal static unsafe void* AcqNeoCreateLink(sbyte* gimSuiteVersion, sbyte* acquireVersion)
    {
        NeoInterface* memory = (NeoInterface*)NativeNew(8ul);
        NeoInterface* link = null;
        // Becomes true only after LinkCreate returns normally. The finally block therefore frees
        // the raw block only when construction threw; on a normal return the memory belongs to
        // link.
        bool constructed = false;
        try
        {
            if (memory != null)
                link = LinkCreate(memory, gimSuiteVersion, acquireVersion);
            constructed = true;
        }
        finally
        {
            if (!constructed)
                NativeDelete(memory, 8ul);
        }
        // A non-zero first byte of the constructed object counts as a failed creation. The object
        // is torn down and its 8 bytes released, in the same order AcqNeoCloseLink uses, and the
        // caller gets null instead of a handle.
        if (*(byte*)link != 0)
        {
            LinkDestroy(link);
            NativeDelete(link, 8ul);
            return null;
        }
        return link;
    }

    /// <summary>
    /// Needs no handle: it forwards through the static SetCommandTimeout near the end of the class
    /// to Neo.
    /// </summary>
    internal static void AcqSetCommandTimeout(int timeout)
    {
        SetCommandTimeout(timeout);
    }

    /// <summary>
    /// The wrappers from here on share this pattern: a null handle is quietly ignored, otherwise
    /// the void pointer is cast back to the link created by AcqNeoCreateLink.
    /// </summary>
    internal static unsafe void AcqNeoSetSilent(void* handle, bool isSilent)
    {
        if (handle != null)
            LinkSetSilent((NeoInterface*)handle, isSilent);
    }

    /// <summary>
    /// Destroys the link, then frees it with the same 8-byte size used at creation. The caller's
    /// copy of the handle is not cleared, so it must not be used or closed again.
    /// </summary>
    internal static unsafe void AcqNeoCloseLink(void* handle)
    {
        if (handle != null)
        {
            LinkDestroy((NeoInterface*)handle);
            NativeDelete(handle, 8ul);
        }
    }

    /// <summary>
    /// str is dereferenced without a check and must point to a valid variable. After the native
    /// array is freed, the caller's pointer is set to null.
    /// </summary>
    internal static unsafe void AcqNeoDeleteString(sbyte** str)
    {
        NativeDeleteArray(*str);
        *str = null;
    }

    /// <summary>
    /// Resolves to the pointer-to-pointer DeleteStringArray overload further down, which frees the
    /// contents and the 16-byte block and nulls *arr.
    /// </summary>
    internal static unsafe void AcqNeoDeleteStringArray(AcqCStringArray** arr)
    {
        DeleteStringArray(arr);
    }

    /// <summary>
    /// A null *forms is skipped, and *forms is cleared after deletion, so calling this twice on the
    /// same variable is harmless.
    /// </summary>
    internal static unsafe void AcqNeoDeleteAcqFormArray(AcqFormArray** forms)
    {
        if (*forms != null)
        {
            DeleteAcqFormArray(*forms);
            *forms = null;
        }
    }

    /// <summary>
    /// The contents are released first and the 16-byte block holding them second, because that
    /// block is still needed while DeleteNeoFieldArray runs. Nulling *fields afterwards makes a
    /// repeat call a no-op.
    /// </summary>
    internal static unsafe void AcqNeoDeleteFields(CNeoFieldsArray** fields)
    {
        if (*fields != null)
        {
            DeleteNeoFieldArray(*fields);
            NativeDelete(*fields, 16ul);
            *fields = null;
        }
    }

    internal static unsafe void AcqNeoDeleteNeoGroups(CNeoGroupArray** groups)
    {
        DeleteNeoGroups(groups);
    }

    internal static unsafe void AcqNeoDeleteRunArray(CNeoAutomationJobRunHistory** runs)
    {
        DeleteRunArray(runs);
    }

    /// <summary>
    /// With a null handle no connection is attempted and false is returned; otherwise the result of
    /// LinkConnect is passed through.
    /// </summary>
    internal static unsafe bool AcqNeoConnect(void* handle, sbyte* dataStoreName, bool isTrusted, sbyte* userName, sbyte* password, sbyte* server, sbyte* database)
    {
        if (handle != null)
            return LinkConnect((NeoInterface*)handle, dataStoreName, isTrusted, userName, password, server, database);
        return false;
    }

    internal static unsafe sbyte* AcqNeoGetConnectionError(void* handle)
    {
        if (handle != null)
            return LinkGetConnectionError((NeoInterface*)handle);
        return null;
    }

    internal static unsafe void AcqNeoDeleteResults(CNeoVariantData** data)
    {
        DeleteResults(data);
    }

    /// <summary>
    /// Returns null for a null handle; a non-null result is later released with
    /// AcqNeoDeleteCachingGroup.
    /// </summary>
    internal static unsafe CNeoScheduleGroup* AcqNeoGetCachingGroup(void* handle, int id)
    {
        if (handle != null)
            return LinkGetCachingGroup((NeoInterface*)handle, id);
        return null;
    }

    /// <summary>
    /// Frees the group's contents, then its 200-byte block. It takes a plain pointer, so it cannot
    /// clear the caller's copy, and that copy must not be used afterwards.
    /// </summary>
    internal static unsafe void AcqNeoDeleteCachingGroup(CNeoScheduleGroup* pgroup)
    {
        if (pgroup != null)
        {
            DeleteNeoScheduleGroup(pgroup);
            NativeDelete(pgroup, 200ul);
        }
    }

    internal static unsafe bool AcqDeleteNeoScheduledGroups(void* handle, CNeoScheduleGroupArray* groups)
    {
        if (handle != null)
            return LinkDeleteScheduledGroups((NeoInterface*)handle, groups);
        return false;
    }

    internal static unsafe bool AcqSaveNeoScheduledGroups(void* handle, CNeoScheduleGroupArray* groups)
    {
        if (handle != null)
            return LinkSaveScheduledGroups((NeoInterface*)handle, groups);
        return false;
    }

    /// <summary>
    /// When the handle is null, *groups is not written, so callers should initialise it beforehand.
    /// </summary>
    internal static unsafe void AcqGetNeoScheduleGroups(void* handle, CNeoScheduleGroupArray** groups)
    {
        if (handle != null)
            LinkGetScheduleGroups((NeoInterface*)handle, groups);
    }

    /// <summary>
    /// The array's contents are released through DeleteNeoScheduleGroupArray and the caller's
    /// pointer is then nulled; a null *groups is skipped.
    /// </summary>
    internal static unsafe void AcqDeleteNeoScheduleGroups(CNeoScheduleGroupArray** groups)
    {
        if (*groups != null)
        {
            DeleteNeoScheduleGroupArray(*groups);
            *groups = null;
        }
    }

    internal static unsafe void AcqInsertCachingLog(void* handle, int logType, sbyte* message, sbyte* details, int id)
    {
        if (handle != null)
            LinkInsertCachingLog((NeoInterface*)handle, logType, message, details, id);
    }

    /// <summary>
    /// -1 is returned for a null handle; for a non-null handle the value comes from
    /// LinkSaveAutomationJob.
    /// </summary>
    internal static unsafe int AcqNeoSaveAutomationJob(void* handle, CNeoAutomationJob* job)
    {
        if (handle != null)
            return LinkSaveAutomationJob((NeoInterface*)handle, job);
        return -1;
    }

    internal static unsafe CNeoAutomationJob* AcqNeoGetJob(void* handle, int id)
    {
        if (handle != null)
            return LinkGetJob((NeoInterface*)handle, id);
        return null;
    }

    internal static unsafe bool AcqNeoDeleteJob(void* handle, int id)
    {
        if (handle != null)
            return LinkDeleteJob((NeoInterface*)handle, id);
        return false;
    }

    internal static unsafe void AcqNeoDeleteQueuedRun(void* handle, int jobId)
    {
        if (handle != null)
            LinkDeleteQueuedRun((NeoInterface*)handle, jobId);
    }

    internal static unsafe CNeoAutomationJobArray* AcqNeoGetAvailableJobs(void* handle)
    {
        if (handle != null)
            return LinkGetAvailableJobs((NeoInterface*)handle);
        return null;
    }

    /// <summary>
    /// fromTime and toTime are passed through unchanged, and the same pair is used by
    /// AcqNeoDeleteJobRunHistory.
    /// </summary>
    internal static unsafe CNeoAutomationJobRunHistory* AcqNeoGetJobRunHistory(void* handle, int jobid, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime)
    {
        if (handle != null)
            return LinkGetJobRunHistory((NeoInterface*)handle, jobid, fromTime, toTime);
        return null;
    }

    internal static unsafe bool AcqNeoDeleteJobRunHistory(void* handle, int jobid, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime)
    {
        if (handle != null)
            return LinkDeleteJobRunHistory((NeoInterface*)handle, jobid, fromTime, toTime);
        return false;
    }

    internal static unsafe bool AcqNeoDeleteCachingHistory(void* handle, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime)
    {
        if (handle != null)
            return LinkDeleteCachingHistory((NeoInterface*)handle, fromTime, toTime);
        return false;
    }

    internal static unsafe bool AcqNeoAddTaskLog(void* handle, int taskid, int jobid, sbyte* key, sbyte* logmsg, int taskStatus)
    {
        if (handle != null)
            return LinkAddTaskLog((NeoInterface*)handle, taskid, jobid, key, logmsg, taskStatus);
        return false;
    }

    internal static unsafe bool AcqNeoInsertJobRunLog(void* handle, CNeoAutomationJobRun* jobrun)
    {
        if (handle != null)
            return LinkInsertJobRunLog((NeoInterface*)handle, jobrun);
        return false;
    }

    internal static unsafe bool AcqNeoSendEmail(void* handle, CNeoMailTemplate* email)
    {
        if (handle != null)
            return LinkSendEmail((NeoInterface*)handle, email);
        return false;
    }

    internal static unsafe CNeoMailTemplateArray* AcqNeoGetEmailTemplates(void* handle)
    {
        if (handle != null)
            return LinkGetEmailTemplates((NeoInterface*)handle);
        return null;
    }

    internal static unsafe bool AcqNeoDeleteMailTemplate(void* handle, int id)
    {
        if (handle != null)
            return LinkDeleteMailTemplate((NeoInterface*)handle, id);
        return false;
    }

    /// <summary>
    /// As with AcqNeoSaveAutomationJob, -1 stands in for a null handle.
    /// </summary>
    internal static unsafe int AcqNeoSaveMailTemplate(void* handle, CNeoMailTemplate* email)
    {
        if (handle != null)
            return LinkSaveMailTemplate((NeoInterface*)handle, email);
        return -1;
    }

    /// <summary>
    /// Takes no handle and does no null check of its own; everything is delegated to
    /// DeleteMailTemplateData.
    /// </summary>
    internal static unsafe void AcqNeoDeleteMailTemplateData(CNeoMailTemplate* mt)
    {
        DeleteMailTemplateData(mt);
    }

    internal static unsafe void AcqNeoDeleteMailTemplateArray(CNeoMailTemplateArray** mta)
    {
        DeleteMailTemplateArray(mta);
    }

    /// <summary>
    /// Needs no link: the call goes through the static TestMail below to Neo.
    /// </summary>
    internal static unsafe bool AcqNeoTestMail(sbyte* servername, sbyte* fromemail, sbyte* username, sbyte* password, int portno, bool usessl, sbyte* toaddress)
    {
        return TestMail(servername, fromemail, username, password, portno, usessl, toaddress);
    }

    internal static unsafe bool AcqNeoAddDataStoretoConfigDatabase(void* handle, sbyte* userName, sbyte* name, sbyte* description, sbyte* connection)
    {
        if (handle != null)
            return LinkAddDataStoreToConfigDatabase((NeoInterface*)handle, userName, name, description, connection);
        return false;
    }

    internal static unsafe bool AcqNeoUpdateAccessstoDataSource(void* handle, sbyte* userName, int id)
    {
        if (handle != null)
            return UpdateDataSourceAccess((NeoInterface*)handle, userName, id);
        return false;
    }

    /// <summary>
    /// *key is cleared before the handle check, so the caller never keeps a stale pointer when the
    /// handle is null.
    /// </summary>
    internal static unsafe void AcqNeoGetIntegrationKey(void* handle, sbyte* integrationType, sbyte** key)
    {
        *key = null;
        if (handle != null)
            *key = LinkGetIntegrationKey((NeoInterface*)handle, integrationType);
    }

    internal static unsafe bool AcqNeoSetIntegrationKey(void* handle, sbyte* integrationType, sbyte* keyValue)
    {
        if (handle != null)
            return LinkSetIntegrationKey((NeoInterface*)handle, integrationType, keyValue);
        return false;
    }

    internal static unsafe void AcqNeoLoadNewDataFromReflex(void* handle)
    {
        if (handle != null)
            LinkLoadNewDataFromReflex((NeoInterface*)handle);
    }

    internal static unsafe CIntegrationImport* AcqNeoReflexImport(void* handle, bool loadnew)
    {
        if (handle != null)
            return LinkReflexImport((NeoInterface*)handle, loadnew);
        return null;
    }

    internal static unsafe CIntegrationImport* AcqNeoGetReflexImportDefinition(void* handle)
    {
        if (handle != null)
            return LinkGetReflexImportDefinition((NeoInterface*)handle);
        return null;
    }

    /// <summary>
    /// Only *pi is checked here. DeleteImport receives the address itself, unlike
    /// AcqNeoDeleteImportDefinition, which nulls *ps on its own.
    /// </summary>
    internal static unsafe void AcqNeoDeleteIntegrationImport(CIntegrationImport** pi)
    {
        if (*pi != null)
            DeleteImport(pi);
    }

    /// <summary>
    /// Releases through DeleteImportSource, then clears the caller's pointer so a repeat call does
    /// nothing.
    /// </summary>
    internal static unsafe void AcqNeoDeleteImportDefinition(CImportSource** ps)
    {
        if (*ps != null)
        {
            DeleteImportSource(*ps);
            *ps = null;
        }
    }

    internal static unsafe void AcqSetReflexSectionsAsProcessed(void* handle, AcqCIntArray* sections)
    {
        if (handle != null)
            LinkSetReflexSectionsAsProcessed((NeoInterface*)handle, sections);
    }

    /// <summary>
    /// tableName, fields and data are passed through to LinkInsertBulkData; with a null handle
    /// nothing is inserted and false is returned.
    /// </summary>
    internal static unsafe bool AcqInsertBulkData(void* handle, sbyte* tableName, CNeoFieldsArray* fields, CNeoVariantData* data)
    {
        if (handle != null)
            return LinkInsertBulkData((NeoInterface*)handle, tableName, fields, data);
        return false;
    }

    /// <summary>
    /// commit is passed through to LinkEndBulkImport; a null handle yields false without touching
    /// the link.
    /// </summary>
    internal static unsafe bool AcqEndBulkImport(void* handle, bool commit)
    {
        if (handle != null)
            return LinkEndBulkImport((NeoInterface*)handle, commit);
        return false;
    }

    internal static unsafe sbyte* AcqNeoGetBulkImportError(void* handle)
    {
        if (handle != null)
            return LinkGetBulkImportError((NeoInterface*)handle);
        return null;
    }

    /// <summary>
    /// With a null handle the connection settings are dropped without any indication to the caller.
    /// </summary>
    internal static unsafe void AcqNeoSetBulkImportConnection(void* handle, sbyte* dataStoreName, bool isTrusted, sbyte* userName, sbyte* password, sbyte* server, sbyte* database)
    {
        if (handle != null)
            LinkSetBulkImportConnection((NeoInterface*)handle, dataStoreName, isTrusted, userName, password, server, database);
    }

    internal static unsafe void AcqNeoRecordMetric(void* handle, sbyte* name, AcqCParamArray* @params)
    {
        if (handle != null)
            LinkRecordMetric((NeoInterface*)handle, name, @params);
    }

    internal static unsafe void AcqNeoSetSessionId(void* handle, sbyte* sessionid)
    {
        if (handle != null)
            LinkSetSessionId((NeoInterface*)handle, sessionid);
    }

    /// <summary>
    /// Unlike AcqNeoGetIntegrationKey, this leaves *id untouched for a null handle, so the caller
    /// must initialise it.
    /// </summary>
    internal static unsafe void AcqNeoGetSessionId(void* handle, sbyte** id)
    {
        if (handle != null)
            LinkGetSessionId((NeoInterface*)handle, id);
    }

    internal static unsafe sbyte* AcqNeoGetServerLocation(void* handle, sbyte* datastoreName)
    {
        if (handle != null)
            return LinkGetServerLocation((NeoInterface*)handle, datastoreName);
        return null;
    }

    /// <summary>
    /// Needs no handle: it forwards through the static LimitAutomationVisibility below to Neo.
    /// </summary>
    internal static bool AcqLimitAutomationVisibility()
    {
        return LimitAutomationVisibility();
    }

    /// <summary>
    /// Needs no handle: conn and configFilePath go through the static helper below to Neo.
    /// </summary>
    internal static unsafe void AcqNeoGetConfigurationConnectionString(sbyte** conn, sbyte* configFilePath)
    {
        GetConfigurationConnectionString(conn, configFilePath);
    }

    internal static unsafe void AcqNeoSetConfigurationConnectionString(sbyte* conn, sbyte* configFilePath)
    {
        SetConfigurationConnectionString(conn, configFilePath);
    }

    /// <summary>
    /// x, y and z are passed by pointer to ConvertCoordinate together with the two WKT strings.
    /// </summary>
    internal static unsafe void AcqNeoConvertCoordinate(sbyte* fromwkt, sbyte* destwkt, double* x, double* y, double* z)
    {
        ConvertCoordinate(fromwkt, destwkt, x, y, z);
    }

    internal static unsafe void AcqNeoDropAuthorisation(void* handle)
    {
        if (handle != null)
            LinkDropAuthorisation((NeoInterface*)handle);
    }

    internal static unsafe bool AcqNeoLoginToLicenseServer(void* handle, bool storedOnly, bool ignoreStored)
    {
        if (handle != null)
            return LinkLoginToLicenseServer((NeoInterface*)handle, storedOnly, ignoreStored);
        return false;
    }

    internal static unsafe sbyte* AcqNeoHasAvailableLicence(void* handle, sbyte* licenceType)
    {
        if (handle != null)
            return LinkHasAvailableLicence((NeoInterface*)handle, licenceType);
        return null;
    }

    internal static unsafe sbyte* AcqNeoGetLicenceError(void* handle)
    {
        if (handle != null)
            return LinkGetLicenceError((NeoInterface*)handle);
        return null;
    }

    internal static unsafe sbyte* AcqNeoGenerateLicenceRequest(void* handle)
    {
        if (handle != null)
            return LinkGenerateLicenceRequest((NeoInterface*)handle);
        return null;
    }

    internal static unsafe sbyte* AcqNeoRequestLicence(void* handle, sbyte* licenceType, bool consume)
    {
        if (handle != null)
            return LinkRequestLicence((NeoInterface*)handle, licenceType, consume);
        return null;
    }

    internal static unsafe sbyte* AcqNeoGetCheckedOutLicence(void* handle, sbyte* licenceType)
    {
        if (handle != null)
            return LinkGetCheckedOutLicence((NeoInterface*)handle, licenceType);
        return null;
    }

    internal static unsafe bool AcqNeoIsLicenceValid(void* handle, sbyte* licenceId)
    {
        if (handle != null)
            return LinkIsLicenceValid((NeoInterface*)handle, licenceId);
        return false;
    }

    internal static unsafe sbyte* AcqNeoCheckoutLicence(void* handle, sbyte* licenceType, int days)
    {
        if (handle != null)
            return LinkCheckoutLicence((NeoInterface*)handle, licenceType, days);
        return null;
    }

    internal static unsafe bool AcqNeoReleaseCheckedOutLicence(void* handle)
    {
        if (handle != null)
            return LinkReleaseCheckedOutLicence((NeoInterface*)handle);
        return false;
    }

    internal static unsafe bool AcqNeoInstallLicence(void* handle, sbyte* licencedata)
    {
        if (handle != null)
            return LinkInstallLicence((NeoInterface*)handle, licencedata);
        return false;
    }

    internal static unsafe bool AcqNeoReleaseLicence(void* handle, sbyte* licenceId)
    {
        if (handle != null)
            return LinkReleaseLicence((NeoInterface*)handle, licenceId);
        return false;
    }

    internal static unsafe void AcqNeoSetLicenceLogin(void* handle, sbyte* user, sbyte* password)
    {
        if (handle != null)
            LinkSetLicenceLogin((NeoInterface*)handle, user, password);
    }

    internal static unsafe void AcqNeoRefreshLicence(void* handle)
    {
        if (handle != null)
            LinkRefreshLicence((NeoInterface*)handle);
    }

    internal static void AcqNeoInitialiseBrowser()
    {
        InitialiseBrowser();
    }

    internal static void AcqNeoShutdownBrowser()
    {
        ShutdownBrowser();
    }

    internal static unsafe sbyte* AcqNeoGetComputerId(void* handle)
    {
        if (handle != null)
            return LinkGetComputerId((NeoInterface*)handle);
        return null;
    }

    internal static unsafe sbyte* AcqNeoGetAvailableLicenceType(void* handle)
    {
        if (handle != null)
            return LinkGetAvailableLicenceType((NeoInterface*)handle);
        return null;
    }

    internal static unsafe bool AcqNeoIsCheckedOut(void* handle, sbyte* licenceId)
    {
        if (handle != null)
            return LinkIsCheckedOut((NeoInterface*)handle, licenceId);
        return false;
    }

    /// <summary>
    /// A null handle yields 0; otherwise the value from LinkRemainingTime is returned.
    /// </summary>
    internal static unsafe int AcqNeoRemainingTime(void* handle, sbyte* licenceId)
    {
        if (handle != null)
            return LinkRemainingTime((NeoInterface*)handle, licenceId);
        return 0;
    }

    /// <summary>
    /// time is written only by LinkExpiryTime, so it stays unchanged when the handle is null.
    /// </summary>
    internal static unsafe void AcqNeoExpiryTime(void* handle, sbyte* licenceId, _SYSTEMTIME* time)
    {
        if (handle != null)
            LinkExpiryTime((NeoInterface*)handle, licenceId, time);
    }

    /// <summary>
    /// Both AcqNeoEncrypt and AcqNeoDecrypt go through the link, so each needs a handle from
    /// AcqNeoCreateLink.
    /// </summary>
    internal static unsafe sbyte* AcqNeoEncrypt(void* handle, sbyte* txt)
    {
        if (handle != null)
            return LinkEncrypt((NeoInterface*)handle, txt);
        return null;
    }

    internal static unsafe sbyte* AcqNeoDecrypt(void* handle, sbyte* txt)
    {
        if (handle != null)
            return LinkDecrypt((NeoInterface*)handle, txt);
        return null;
    }

    internal static unsafe sbyte* AcqNeoGetAppSetting(sbyte* settingName)
    {
        return GetAppSetting(settingName);
    }

    /// <summary>
    /// A null *arr is a no-op. Otherwise the single-pointer overload releases the contents, the
    /// 16-byte block is freed, and the caller's pointer is nulled so a second call is harmless.
    /// </summary>
    internal static unsafe void DeleteStringArray(AcqCStringArray** arr)
    {
        if (*arr != null)
        {
            DeleteStringArray(*arr);
            NativeDelete(*arr, 16ul);
            *arr = null;
        }
    }

    /// <summary>
    /// Same three steps as DeleteStringArray: the contents go through the single-pointer
    /// DeleteResults, then the 16-byte block is freed, then *data is nulled.
    /// </summary>
    internal static unsafe void DeleteResults(CNeoVariantData** data)
    {
        if (*data != null)
        {
            DeleteResults(*data);
            NativeDelete(*data, 16ul);
            *data = null;
        }
    }

    /// <summary>
    /// Walks the tasks by testing Current instead of MoveNext's result. It returns the first task
    /// whose nullable Id has a value equal to id, or null once Current is null; tasks with no Id
    /// never match.
    /// </summary>
    internal static AcquireJobTask GetTask(IJob neoJob, int id)
    {
        IEnumerator<AcquireJobTask> tasks = neoJob.Tasks.GetEnumerator();
        tasks.Reset();
        tasks.MoveNext();
        while (tasks.Current != null)
        {
            if (tasks.Current.Id.HasValue && tasks.Current.Id.Value == id)
                return tasks.Current;
            tasks.MoveNext();
        }
        return null;
    }

    /// <summary>
    /// Maps an element type to a CLR type for callers that need one. For example, Long gives long,
    /// and any value not listed falls back to string, the same as String.
    /// </summary>
    internal static Type GetObjectType(NeoTypes.ElementType ltype)
    {
        switch (ltype)
        {
            case NeoTypes.ElementType.String:
                return typeof(string);
            case NeoTypes.ElementType.DateTime:
                return typeof(DateTime);
            case NeoTypes.ElementType.Integer:
                return typeof(int);
            case NeoTypes.ElementType.Double:
                return typeof(double);
            case NeoTypes.ElementType.Boolean:
                return typeof(bool);
            case NeoTypes.ElementType.Long:
                return typeof(long);
            default:
                return typeof(string);
        }
    }

    /// <summary>
    /// Reset runs first so the count covers the whole sequence even if the enumerator was partly
    /// consumed. The enumerator is left positioned past its last item, and an empty sequence gives
    /// 0.
    /// </summary>
    internal static int CountIntEnumerator(IEnumerator<int> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Marshals the boxed value into a temporary unmanaged buffer sized by Marshal.SizeOf of its
    /// type and reads the first four bytes as an int. A value whose first field holds 7 gives 7.
    /// The buffer is freed before returning.
    /// </summary>
    internal static unsafe int ReadIntFromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    /// <summary>
    /// Same reset-and-count pattern as CountIntEnumerator, applied to job tasks.
    /// </summary>
    internal static int CountJobTasks(IEnumerator<AcquireJobTask> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Only the first byte of the marshaled layout is read, so wider values give just their leading
    /// byte.
    /// </summary>
    internal static unsafe sbyte ReadSByteFromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        sbyte result = *(sbyte*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    internal static int CountStrings(IEnumerator<string> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    internal static int CountMailTemplates(IEnumerator<MailTemplateModel> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Reads the leading four bytes, like ReadIntFromValue, and casts the int to
    /// CMailTemplateStatus without checking that it is a defined member.
    /// </summary>
    internal static unsafe CMailTemplateStatus ReadMailTemplateStatus(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return (CMailTemplateStatus)result;
    }

    internal static int CountDaysOfWeek(IEnumerator<DayOfWeek> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Reads the first four bytes as an IEEE single; the value must marshal to at least four bytes.
    /// </summary>
    internal static unsafe float ReadSingleFromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        float result = *(float*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    /// <summary>
    /// Reads only the first two bytes as a signed 16-bit integer.
    /// </summary>
    internal static unsafe short ReadInt16FromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        short result = *(short*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    internal static unsafe int ReadIntFromStruct(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    /// <summary>
    /// Reads the first eight bytes as a double, so the marshaled size must be at least eight bytes.
    /// </summary>
    internal static unsafe double ReadDoubleFromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        double result = *(double*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    /// <summary>
    /// Any non-zero first byte gives true, so 1 and 255 both read as true; the other bytes are
    /// ignored.
    /// </summary>
    internal static unsafe bool ReadBoolFromValue(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        bool result = *(byte*)buffer.ToPointer() != 0;
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    internal static int CountFormDefs(IEnumerator<IFormDef> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    internal static int CountFieldDefinitions(IEnumerator<NeoFieldDefinition> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    internal static int CountCachedGroups(IEnumerator<ICachedCompoundGroup> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    internal static int CountJobs(IEnumerator<IJob> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    internal static int CountJobRuns(IEnumerator<JobRun> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Same four-byte read as ReadIntFromValue and ReadIntFromStruct.
    /// </summary>
    internal static unsafe int ReadIntFromValueType(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return result;
    }

    /// <summary>
    /// The int read from the leading four bytes is cast to JobStatus without a range check.
    /// </summary>
    internal static unsafe NeoTypes.JobStatus ReadJobStatus(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return (NeoTypes.JobStatus)result;
    }

    internal static int CountTaskRuns(IEnumerator<TaskRun> enumerator)
    {
        enumerator.Reset();
        int count = 0;
        while (enumerator.MoveNext())
            count++;
        return count;
    }

    /// <summary>
    /// Same four-byte read as ReadJobStatus, cast to JobTaskStatus without a range check.
    /// </summary>
    internal static unsafe NeoTypes.JobTaskStatus ReadJobTaskStatus(ValueType val)
    {
        IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(val.GetType()));
        Marshal.StructureToPtr(val, buffer, false);
        int result = *(int*)buffer.ToPointer();
        Marshal.FreeHGlobal(buffer);
        return (NeoTypes.JobTaskStatus)result;
    }

    /// <summary>
    /// Static forwards to Neo start here; none of them needs a link handle.
    /// </summary>
    internal static void SetCommandTimeout(int timeout)
    {
        Neo.SetCommandTimeout(timeout);
    }

    internal static unsafe bool TestMail(sbyte* servername, sbyte* fromemail, sbyte* username, sbyte* password, int portno, bool usessl, sbyte* toaddress)
    {
        return Neo.TestMail(servername, fromemail, username, password, portno, usessl, toaddress);
    }

    internal static unsafe bool UpdateDataSourceAccess(NeoInterface* link, sbyte* userName, int id)
    {
        return true;
    }

    internal static bool LimitAutomationVisibility()
    {
        return Neo.LimitAutomationVisibility();
    }

    internal static unsafe void GetConfigurationConnectionString(sbyte** conn, sbyte* configFilePath)
    {
        Neo.GetConfigurationConnectionString(conn, configFilePath);
    }

    internal static unsafe void SetConfigurationConnectionString(sbyte* conn, sbyte* configFilePath)
    {
        Neo.SetConfigurationConnectionString(conn, configFilePath);
    }

    internal static unsafe void ConvertCoordinate(sbyte* fromwkt, sbyte* destwkt, double* x, double* y, double* z)
    {
        Neo.ConvertCoordinate(fromwkt, destwkt, x, y, z);
    }

    internal static void InitialiseBrowser()
    {
        Neo.InitialiseBrowser();
    }

    internal static void ShutdownBrowser()
    {
        Neo.ShutdownBrowser();
    }

    /// <summary>
    /// Returns the pointer that Neo.GetAppSetting produces for settingName, unchanged.
    /// </summary>
    internal static unsafe sbyte* GetAppSetting(sbyte* settingName)
    {
        return Neo.GetAppSetting(settingName);
    }
}
