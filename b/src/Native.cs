/*
 * Converts between native structures and NeoAccess objects so that exported Link functions can
 * reach a registered Neo for native callers. LinkCreate registers a Neo under a fresh link id in a
 * locked table. Every other Link function finds it through Call, which turns a closed link or any
 * exception into a fixed failed value, and LinkDestroy removes it. Results go out as blocks from
 * NativeNew, zeroed so that unset pointers and counts read as null and zero, and the Delete
 * helpers walk the same shapes to free them. Pointer results pass through Call as IntPtr and are
 * cast back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using Acquire.Library.Automation;
using Acquire.Library.Integration;
using Acquire.Library.Mail;
using NeoConnection;

/// <summary>
/// The native half of the bridge: native memory, the conversions between native structures and
/// the managed objects of NeoAccess, the delete helpers and the Link functions the exports call.
/// Native memory is unmanaged (AllocHGlobal); strings are NUL-terminated ANSI; arrays are a
/// pointer to their items and a count. No exception leaves a Link function.
/// </summary>
internal partial class Module1
{
    // ---- native memory

    /// <summary>
    /// A zeroed block of the given size.
    /// </summary>
    internal static unsafe void* NativeNew(ulong size)
    {
        // AllocHGlobal does not clear the block, so the loop zeroes it byte by byte. Every
        // structure built here relies on this to leave unset pointers null and counts zero; a size
        // of 16 clears 16 bytes.
        byte* block = (byte*)Marshal.AllocHGlobal((IntPtr)(long)size);
        for (ulong i = 0; i < size; i++)
            block[i] = 0;
        return block;
    }

    /// <summary>
    /// The size is not used, and the block is freed like any other, so sizes passed by callers,
    /// such as 16, have no effect.
    /// </summary>
    internal static unsafe void NativeDelete(void* block, ulong size)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>
    /// Frees a string or an item block; a null pointer frees nothing.
    /// </summary>
    internal static unsafe void NativeDeleteArray(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>
    /// A count of zero or less gives a null item pointer instead of a block, so an empty array is a
    /// null pointer with a count of 0. The byte size is the count times the item size, worked out
    /// as an int: 3 items of 16 bytes ask for 48.
    /// </summary>
    static unsafe T* NewArray<T>(int count) where T : unmanaged
    {
        return count > 0 ? (T*)NativeNew((ulong)(count * sizeof(T))) : null;
    }

    /// <summary>
    /// A native copy of the string, freed with AcqNeoDeleteString; null for null.
    /// </summary>
    internal static unsafe sbyte* UnManagedString(string text)
    {
        // Each call makes its own allocation, so every string placed in a returned structure has
        // to be freed on its own.
        return (sbyte*)Marshal.StringToHGlobalAnsi(text);
    }

    /// <summary>
    /// Writes a new native copy through the caller's pointer; whatever it pointed at before is not
    /// freed.
    /// </summary>
    internal static unsafe void UnManagedString(string text, sbyte** to)
    {
        *to = UnManagedString(text);
    }

    /// <summary>
    /// Reads the bytes up to the terminating NUL. A null pointer gives null, so optional native
    /// fields stay null in the managed objects.
    /// </summary>
    static unsafe string ManagedString(sbyte* text)
    {
        return text == null ? null : new String(text);
    }

    /// <summary>
    /// The item block holds one pointer per string, and each string is allocated separately; a null
    /// entry in the list becomes a null item.
    /// </summary>
    static unsafe AcqCStringArray NativeStrings(IList<string> strings)
    {
        var array = new AcqCStringArray { Count = strings.Count, Items = (sbyte**)NativeNew((ulong)(strings.Count * sizeof(sbyte*))) };
        for (int i = 0; i < strings.Count; i++)
            array.Items[i] = UnManagedString(strings[i]);
        return array;
    }

    /// <summary>
    /// A null array pointer gives an empty list, and a null item gives a null entry.
    /// </summary>
    static unsafe List<string> ManagedStrings(AcqCStringArray* array)
    {
        var strings = new List<string>();
        for (int i = 0; array != null && i < array->Count; i++)
            strings.Add(ManagedString(array->Items[i]));
        return strings;
    }

    /// <summary>
    /// Frees the strings and the item block, leaving the header empty.
    /// </summary>
    internal static unsafe void DeleteStringArray(AcqCStringArray* array)
    {
        if (array == null)
            return;
        // The strings are freed first because their pointers live in the item block that is freed
        // after them.
        for (int i = 0; i < array->Count; i++)
            NativeDeleteArray(array->Items[i]);
        NativeDeleteArray(array->Items);
        // Clearing the header makes a repeated call free nothing: the loop then runs zero times,
        // and a null block frees nothing.
        array->Items = null;
        array->Count = 0;
    }

    /// <summary>
    /// Appends to the list without clearing it; a null source adds nothing.
    /// </summary>
    internal static unsafe void CopyIntArray(List<int> to, AcqCIntArray* from)
    {
        for (int i = 0; from != null && i < from->Count; i++)
            to.Add(from->Items[i]);
    }

    /// <summary>
    /// No value gives an all-zero structure, which ManagedTime reads back as null because its year
    /// is 0.
    /// </summary>
    static _SYSTEMTIME NativeTime(DateTime? time)
    {
        if (!time.HasValue)
            return default(_SYSTEMTIME);
        DateTime t = time.Value;
        // DayOfWeek counts from Sunday as 0, the same way wDayOfWeek does; each field is narrowed
        // to short.
        return new _SYSTEMTIME
        {
            wYear = (short)t.Year, wMonth = (short)t.Month, wDayOfWeek = (short)t.DayOfWeek, wDay = (short)t.Day,
            wHour = (short)t.Hour, wMinute = (short)t.Minute, wSecond = (short)t.Second, wMilliseconds = (short)t.Millisecond
        };
    }

    /// <summary>
    /// Null for a null pointer or a zero date.
    /// </summary>
    static unsafe DateTime? ManagedTime(_SYSTEMTIME* time)
    {
        // wDayOfWeek is not read, because the DateTime works it out itself. Fields out of range
        // make the DateTime constructor throw, and inside Call that yields the failed value.
        if (time == null || time->wYear == 0)
            return null;
        return new DateTime(time->wYear, time->wMonth, time->wDay, time->wHour, time->wMinute, time->wSecond, time->wMilliseconds);
    }

    /// <summary>
    /// Native code marks a missing id with 0 or less: 0 and -1 give null, and 7 gives 7.
    /// </summary>
    static int? ManagedId(int id)
    {
        return id > 0 ? id : (int?)null;
    }

    // ---- links

    static readonly Dictionary<int, Neo> links = new Dictionary<int, Neo>();
    /// <summary>
    /// The last id handed out. Ids start at 1 and only grow, so a LinkId of 0 never names a
    /// registered link.
    /// </summary>
    static int lastLinkId;

    /// <summary>
    /// Makes the link's Neo; the link stays marked unusable unless Neo is valid.
    /// </summary>
    internal static unsafe NeoInterface* LinkCreate(NeoInterface* link, sbyte* gimSuiteVersion, sbyte* acquireVersion)
    {
        // The link is marked unusable before anything else, so a throwing Neo constructor leaves
        // it invalid and with no entry in the table.
        link->Invalid = 1;
        try
        {
            var neo = new Neo(gimSuiteVersion, acquireVersion);
            lock (links)
            {
                // The id and the table entry are set together under the lock, so two links created
                // at the same time cannot share an id.
                link->LinkId = ++lastLinkId;
                links[link->LinkId] = neo;
            }
            // A Neo that is not valid stays registered; only the flag tells the caller not to use
            // it.
            link->Invalid = (byte)(neo.IsValid ? 0 : 1);
        }
        catch (Exception)
        {
        }
        // The same pointer comes back, so the caller can test Invalid on the result.
        return link;
    }

    internal static unsafe void LinkDestroy(NeoInterface* link)
    {
        Neo neo;
        lock (links)
        {
            // Removing the entry first means any later Call on this link finds nothing and returns
            // its failed value.
            if (links.TryGetValue(link->LinkId, out neo))
                links.Remove(link->LinkId);
        }
        try
        {
            // The session is closed outside the lock, and any exception from it is swallowed. A
            // link that was never registered gives a null neo, and nothing is closed.
            neo?.CloseSession();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs the action on the link's Neo; a closed link or an exception gives the failed value.
    /// </summary>
    static unsafe T Call<T>(NeoInterface* link, Func<Neo, T> action, T failed = default(T))
    {
        try
        {
            Neo neo;
            // The lock covers only the lookup; the action runs after the lock is released.
            lock (links)
                links.TryGetValue(link->LinkId, out neo);
            // A link that was destroyed or never created gives the failed value, and so does any
            // exception from the action. For pointer results the failed value is IntPtr.Zero, a
            // null pointer.
            return neo == null ? failed : action(neo);
        }
        catch (Exception)
        {
            return failed;
        }
    }

    static unsafe void Call(NeoInterface* link, Action<Neo> action)
    {
        // Wraps the action so it can use the generic Call; the boolean it returns is dropped.
        Call(link, neo => { action(neo); return true; });
    }

    static unsafe sbyte* CallString(NeoInterface* link, Func<Neo, string> action)
    {
        // A failed call or a closed link gives null from Call, and so a null native string.
        return UnManagedString(Call(link, action));
    }

    // ---- session and connection

    internal static unsafe void LinkSetSilent(NeoInterface* link, bool isSilent) => Call(link, n => n.SetSilent(isSilent));

    /// <summary>
    /// Every text argument is turned into a managed string here; a closed link or an exception
    /// gives false.
    /// </summary>
    internal static unsafe bool LinkConnect(NeoInterface* link, sbyte* dataStoreName, bool isTrusted, sbyte* userName, sbyte* password, sbyte* server, sbyte* database) =>
        Call(link, n => n.Connect(ManagedString(dataStoreName), isTrusted, ManagedString(userName), ManagedString(password), ManagedString(server), ManagedString(database)));

    internal static unsafe sbyte* LinkGetConnectionError(NeoInterface* link) => CallString(link, n => n.GetConnectionError());

    /// <summary>
    /// The native pointer goes to Neo as it is, with no conversion here.
    /// </summary>
    internal static unsafe void LinkSetSessionId(NeoInterface* link, sbyte* sessionid) => Call(link, n => n.SetSessionId(sessionid));

    internal static unsafe void LinkGetSessionId(NeoInterface* link, sbyte** id) => Call(link, n => n.GetSessionId(id));

    internal static unsafe sbyte* LinkGetServerLocation(NeoInterface* link, sbyte* datastoreName) => CallString(link, n => n.GetServerLocation(datastoreName));

    internal static unsafe bool LinkAddDataStoreToConfigDatabase(NeoInterface* link, sbyte* userName, sbyte* name, sbyte* description, sbyte* connection) =>
        Call(link, n => n.AddDataStoretoConfigDatabase(userName, name, description, connection));

    /// <summary>
    /// Encrypt and Decrypt are static, so the link's Neo is not used. Even so, a closed link gives
    /// a null result, because Call never reaches the action.
    /// </summary>
    internal static unsafe sbyte* LinkEncrypt(NeoInterface* link, sbyte* txt) => CallString(link, n => Neo.Encrypt(txt));

    internal static unsafe sbyte* LinkDecrypt(NeoInterface* link, sbyte* txt) => CallString(link, n => Neo.Decrypt(txt));

    // ---- automation jobs

    static unsafe void FillJob(CNeoAutomationJob* native, IJob job)
    {
        // A job with no id is written as 0, which ManagedJob reads back as no id.
        native->Id = job.Id ?? 0;
        native->Name = UnManagedString(job.Name);
        native->Description = UnManagedString(job.Description);
        // The count comes from CountJobTasks, and the loop then reads job.Tasks by index up to
        // that count.
        native->TaskCount = CountJobTasks(job.Tasks.GetEnumerator());
        // A job without tasks gets a null task pointer from NewArray.
        native->Tasks = NewArray<CNeoAutomationTask>(native->TaskCount);
        for (int i = 0; i < native->TaskCount; i++)
        {
            AcquireJobTask task = job.Tasks[i];
            native->Tasks[i].Id = task.Id ?? 0;
            native->Tasks[i].Name = UnManagedString(task.Name);
            native->Tasks[i].TaskType = UnManagedString(task.TaskType);
            native->Tasks[i].Parameters = UnManagedString(task.Parameters);
        }
    }

    static unsafe CNeoAutomationJob* NativeJob(IJob job)
    {
        // A missing job gives a null pointer, so LinkGetJob returns null both when there is no
        // such job and when the call fails.
        if (job == null)
            return null;
        var native = (CNeoAutomationJob*)NativeNew((ulong)sizeof(CNeoAutomationJob));
        FillJob(native, job);
        return native;
    }

    static unsafe Job ManagedJob(CNeoAutomationJob* native)
    {
        var job = new Job { Id = ManagedId(native->Id), Name = ManagedString(native->Name), Description = ManagedString(native->Description) };
        // Tasks are added in native order; LinkSaveAutomationJob relies on this when it copies ids
        // back by index.
        for (int i = 0; i < native->TaskCount; i++)
        {
            CNeoAutomationTask* task = &native->Tasks[i];
            job.Tasks.Add(new AcquireJobTask { Id = ManagedId(task->Id), Name = ManagedString(task->Name), TaskType = ManagedString(task->TaskType), Parameters = ManagedString(task->Parameters) });
        }
        return job;
    }

    /// <summary>
    /// Saves the job; the ids it and its tasks were given are written back into it.
    /// </summary>
    internal static unsafe int LinkSaveAutomationJob(NeoInterface* link, CNeoAutomationJob* native) => Call(link, n =>
    {
        Job job = ManagedJob(native);
        int id = n.SaveJob(job);
        // Only a positive id counts as saved. On 0 or less the native ids are left untouched, and
        // -1 comes back for a closed link or an exception.
        if (id > 0)
        {
            native->Id = id;
            // Task ids are taken from the managed tasks after the save and matched by index; a
            // task still without an id is written as 0.
            for (int i = 0; i < native->TaskCount; i++)
                native->Tasks[i].Id = job.Tasks[i].Id ?? 0;
        }
        return id;
    }, -1);

    /// <summary>
    /// Pointer types cannot be type arguments, so the result travels through Call as an IntPtr and
    /// is cast back. A failure gives IntPtr.Zero, a null pointer.
    /// </summary>
    internal static unsafe CNeoAutomationJob* LinkGetJob(NeoInterface* link, int id) => (CNeoAutomationJob*)Call(link, n => (IntPtr)NativeJob(n.GetJob(id)));

    internal static unsafe CNeoAutomationJobArray* LinkGetAvailableJobs(NeoInterface* link) => (CNeoAutomationJobArray*)Call(link, n =>
    {
        List<IJob> jobs = n.GetJobs();
        // The header is allocated before the count is known. Its count then comes from CountJobs,
        // and the items are filled in list order.
        var array = (CNeoAutomationJobArray*)NativeNew((ulong)sizeof(CNeoAutomationJobArray));
        array->Count = CountJobs(jobs.GetEnumerator());
        array->Items = NewArray<CNeoAutomationJob>(array->Count);
        // Each job is filled in place inside the item block, so freeing one means freeing its
        // strings and tasks, not the item itself.
        for (int i = 0; i < array->Count; i++)
            FillJob(&array->Items[i], jobs[i]);
        return (IntPtr)array;
    });

    internal static unsafe bool LinkDeleteJob(NeoInterface* link, int id) => Call(link, n => n.DeleteJob(id));

    internal static unsafe void LinkDeleteQueuedRun(NeoInterface* link, int jobId) => Call(link, n => n.DeleteQueuedRun(jobId));

    internal static unsafe bool LinkAddTaskLog(NeoInterface* link, int taskid, int jobid, sbyte* key, sbyte* logmsg, int taskStatus) =>
        Call(link, n => n.AddTaskLog(taskid, jobid, key, logmsg, taskStatus));

    /// <summary>
    /// The run's job name, job id, details and start time go to NeoAccess.InsertJobRunLog.
    /// </summary>
    internal static unsafe bool LinkInsertJobRunLog(NeoInterface* link, CNeoAutomationJobRun* run) =>
        Call(link, n => n.InsertJobRunLog(run->JobName, run->JobId, run->Details, ManagedTime(&run->StartTime)));

    // ---- run history

    static unsafe void FillRun(CNeoAutomationJobRun* native, JobRun run)
    {
        // A run without an id is written as 0.
        native->JobRunId = run.JobRunId ?? 0;
        native->JobId = run.JobId;
        // Each status is passed as an int through ReadJobStatus or ReadJobTaskStatus instead of
        // being copied directly.
        native->Status = ReadJobStatus((int)run.Status);
        // A missing time becomes the all-zero date, which ManagedTime reads as null.
        native->StartTime = NativeTime(run.StartTime);
        native->EndTime = NativeTime(run.EndTime);
        native->TaskRunCount = CountTaskRuns(run.TaskRuns.GetEnumerator());
        native->TaskRuns = NewArray<CNeoAutomationTaskRun>(native->TaskRunCount);
        for (int i = 0; i < native->TaskRunCount; i++)
        {
            TaskRun taskRun = run.TaskRuns[i];
            native->TaskRuns[i].TaskId = taskRun.TaskId;
            native->TaskRuns[i].Status = ReadJobTaskStatus((int)taskRun.Status);
            // Keys and messages are two arrays built from the same logs in the same order, so item
            // i of each belongs to the same log entry.
            native->TaskRuns[i].LogKeys = NativeStrings(taskRun.DetailedTaskLogs.Select(l => l.Key).ToList());
            native->TaskRuns[i].LogMessages = NativeStrings(taskRun.DetailedTaskLogs.Select(l => l.Value).ToList());
        }
    }

    /// <summary>
    /// A null fromTime or toTime pointer, or a zero date, is passed on as no bound.
    /// </summary>
    internal static unsafe CNeoAutomationJobRunHistory* LinkGetJobRunHistory(NeoInterface* link, int jobid, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime) =>
        (CNeoAutomationJobRunHistory*)Call(link, n =>
        {
            IList<JobRun> runs = n.LoadRunHistory(jobid, ManagedTime(fromTime), ManagedTime(toTime));
            // No run list gives a null pointer, while an empty list gives a header with a count of
            // 0 and null items.
            if (runs == null)
                return IntPtr.Zero;
            var history = (CNeoAutomationJobRunHistory*)NativeNew((ulong)sizeof(CNeoAutomationJobRunHistory));
            history->Count = CountJobRuns(runs.GetEnumerator());
            history->Items = NewArray<CNeoAutomationJobRun>(history->Count);
            for (int i = 0; i < history->Count; i++)
                FillRun(&history->Items[i], runs[i]);
            return (IntPtr)history;
        });

    internal static unsafe bool LinkDeleteJobRunHistory(NeoInterface* link, int jobid, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime) =>
        Call(link, n => n.DeleteRunHistory(jobid, ManagedTime(fromTime), ManagedTime(toTime)));

    /// <summary>
    /// Takes a pointer to the caller's pointer so it can clear it once the block is freed.
    /// </summary>
    internal static unsafe void DeleteRunArray(CNeoAutomationJobRunHistory** runs)
    {
        if (*runs == null)
            return;
        for (int i = 0; i < (*runs)->Count; i++)
        {
            CNeoAutomationJobRun* run = &(*runs)->Items[i];
            // Each task run's log arrays are freed before the task run block that holds their
            // headers.
            for (int t = 0; t < run->TaskRunCount; t++)
            {
                DeleteStringArray(&run->TaskRuns[t].LogKeys);
                DeleteStringArray(&run->TaskRuns[t].LogMessages);
            }
            NativeDeleteArray(run->TaskRuns);
            // FillRun does not set JobName or Details, so a history built here has them null from
            // the zeroed block, and freeing them frees nothing.
            NativeDeleteArray(run->JobName);
            NativeDeleteArray(run->Details);
        }
        NativeDeleteArray((*runs)->Items);
        // NativeDelete ignores the 16 passed here; the header is freed whatever its size.
        NativeDelete(*runs, 16ul);
        *runs = null;
    }

    // ---- mail

    /// <summary>
    /// The managed template; withId keeps the template's id (an id of 0 or less is a new one).
    /// </summary>
    internal static unsafe MailTemplateModel GetMailModel(CNeoMailTemplate* native, bool withId)
    {
        return new MailTemplateModel
        {
            MailTemplateId = withId ? ManagedId(native->Id) : null,
            Status = (MailTemplateStatus)(int)native->Status,
            Name = ManagedString(native->Name),
            ToAddresses = ManagedString(native->ToAddresses),
            Subject = ManagedString(native->Subject),
            Body = ManagedString(native->Body)
        };
    }

    internal static unsafe bool LinkSendEmail(NeoInterface* link, CNeoMailTemplate* email) => Call(link, n => n.SendEmail(email));

    internal static unsafe int LinkSaveMailTemplate(NeoInterface* link, CNeoMailTemplate* email) => Call(link, n =>
    {
        int id = n.SaveMailTemplate(email);
        // Only a positive id is written back into the native template; a closed link or an
        // exception gives -1.
        if (id > 0)
            email->Id = id;
        return id;
    }, -1);

    internal static unsafe bool LinkDeleteMailTemplate(NeoInterface* link, int id) => Call(link, n => n.DeleteMailTemplate(id));

    internal static unsafe CNeoMailTemplateArray* LinkGetEmailTemplates(NeoInterface* link) => (CNeoMailTemplateArray*)Call(link, n =>
    {
        // A null template list gives a null pointer.
        List<MailTemplateModel> templates = n.GetMailTemplates()?.ToList();
        if (templates == null)
            return IntPtr.Zero;
        var array = (CNeoMailTemplateArray*)NativeNew((ulong)sizeof(CNeoMailTemplateArray));
        array->Count = CountMailTemplates(templates.GetEnumerator());
        array->Items = NewArray<CNeoMailTemplate>(array->Count);
        for (int i = 0; i < array->Count; i++)
        {
            CNeoMailTemplate* native = &array->Items[i];
            // A template without an id is written as 0, which GetMailModel turns back into no id.
            native->Id = templates[i].MailTemplateId ?? 0;
            // The status is passed as an int through ReadMailTemplateStatus.
            native->Status = ReadMailTemplateStatus((int)templates[i].Status);
            native->Name = UnManagedString(templates[i].Name);
            native->ToAddresses = UnManagedString(templates[i].ToAddresses);
            native->Subject = UnManagedString(templates[i].Subject);
            native->Body = UnManagedString(templates[i].Body);
        }
        return (IntPtr)array;
    });

    /// <summary>
    /// Frees the template's strings, not the template itself.
    /// </summary>
    internal static unsafe void DeleteMailTemplateData(CNeoMailTemplate* mt)
    {
        if (mt == null)
            return;
        NativeDeleteArray(mt->Name);
        NativeDeleteArray(mt->ToAddresses);
        NativeDeleteArray(mt->Subject);
        NativeDeleteArray(mt->Body);
        // Clearing the pointers makes a repeated call free nothing.
        mt->Name = mt->ToAddresses = mt->Subject = mt->Body = null;
    }

    internal static unsafe void DeleteMailTemplateArray(CNeoMailTemplateArray** mta)
    {
        if (*mta == null)
            return;
        // Each template's strings are freed in place, then the block holding the templates, and
        // then the header.
        for (int i = 0; i < (*mta)->Count; i++)
            DeleteMailTemplateData(&(*mta)->Items[i]);
        NativeDeleteArray((*mta)->Items);
        NativeDelete(*mta, 16ul);
        *mta = null;
    }

    // ---- caching groups

    static unsafe void FillScheduleGroup(CNeoScheduleGroup* native, ICachedCompoundGroup group)
    {
        native->Id = group.Id ?? 0;
        native->Label = UnManagedString(group.Label);
        // Enabled is stored as a byte, 1 or 0, and read back as true for any nonzero value.
        native->Schedule.Enabled = (byte)(group.Schedule.Enabled ? 1 : 0);
        native->Schedule.IntervalMinutes = group.Schedule.IntervalMinutes;
        native->Schedule.Start = NativeTime(group.Schedule.Start);
        // Days are copied as ints, with Sunday as 0 and Saturday as 6; with no days the item
        // pointer is null.
        native->Schedule.DaysOfWeek.Count = CountDaysOfWeek(group.Schedule.DaysOfWeek.GetEnumerator());
        native->Schedule.DaysOfWeek.Items = NewArray<int>(native->Schedule.DaysOfWeek.Count);
        for (int i = 0; i < native->Schedule.DaysOfWeek.Count; i++)
            native->Schedule.DaysOfWeek.Items[i] = (int)group.Schedule.DaysOfWeek[i];
        // Compounds become a separate string array, which DeleteNeoScheduleGroup frees through
        // DeleteStringArray.
        native->Compounds = NativeStrings(group.Compounds);
    }

    static unsafe CachedCompoundGroup ManagedScheduleGroup(CNeoScheduleGroup* native)
    {
        var group = new CachedCompoundGroup { Id = ManagedId(native->Id), Label = ManagedString(native->Label) };
        group.Schedule.Enabled = native->Schedule.Enabled != 0;
        group.Schedule.IntervalMinutes = native->Schedule.IntervalMinutes;
        // An all-zero start date becomes default(DateTime), because Start takes no null here.
        group.Schedule.Start = ManagedTime(&native->Schedule.Start) ?? default(DateTime);
        var days = new List<int>();
        // Days are gathered as ints first and then cast to DayOfWeek, so a value of 1 becomes
        // Monday.
        CopyIntArray(days, &native->Schedule.DaysOfWeek);
        group.Schedule.DaysOfWeek.AddRange(days.Select(d => (DayOfWeek)d));
        group.Compounds.AddRange(ManagedStrings(&native->Compounds));
        return group;
    }

    internal static unsafe CNeoScheduleGroup* LinkGetCachingGroup(NeoInterface* link, int id) => (CNeoScheduleGroup*)Call(link, n =>
    {
        ICachedCompoundGroup group = n.GetCachedGroup(id);
        // No such group gives a null pointer.
        if (group == null)
            return IntPtr.Zero;
        var native = (CNeoScheduleGroup*)NativeNew((ulong)sizeof(CNeoScheduleGroup));
        FillScheduleGroup(native, group);
        return (IntPtr)native;
    });

    /// <summary>
    /// The result goes out through groups. A closed link, an exception or a null group list sets it
    /// to null.
    /// </summary>
    internal static unsafe void LinkGetScheduleGroups(NeoInterface* link, CNeoScheduleGroupArray** groups)
    {
        *groups = (CNeoScheduleGroupArray*)Call(link, n =>
        {
            List<ICachedCompoundGroup> managed = n.GetCachedGroups()?.ToList();
            if (managed == null)
                return IntPtr.Zero;
            var array = (CNeoScheduleGroupArray*)NativeNew((ulong)sizeof(CNeoScheduleGroupArray));
            array->Count = CountCachedGroups(managed.GetEnumerator());
            array->Items = NewArray<CNeoScheduleGroup>(array->Count);
            for (int i = 0; i < array->Count; i++)
                FillScheduleGroup(&array->Items[i], managed[i]);
            return (IntPtr)array;
        });
    }

    /// <summary>
    /// Saves every group; each one's id is written back. False when any save fails.
    /// </summary>
    internal static unsafe bool LinkSaveScheduledGroups(NeoInterface* link, CNeoScheduleGroupArray* groups) => Call(link, n =>
    {
        bool saved = true;
        for (int i = 0; groups != null && i < groups->Count; i++)
        {
            // Each group is converted and saved on its own, and a failure does not stop the groups
            // after it.
            int id = n.SaveCachedCompoundGroup(ManagedScheduleGroup(&groups->Items[i]));
            // Here an id of 0 still counts as saved; only a negative one marks a failure. With
            // three groups where the second returns -1, the first and third get their ids and the
            // result is false. A null array gives true.
            if (id >= 0)
                groups->Items[i].Id = id;
            else
                saved = false;
        }
        return saved;
    });

    internal static unsafe bool LinkDeleteScheduledGroups(NeoInterface* link, CNeoScheduleGroupArray* groups) => Call(link, n =>
    {
        bool deleted = true;
        for (int i = 0; groups != null && i < groups->Count; i++)
            deleted &= n.DeleteCachedGroup(groups->Items[i].Id);
        return deleted;
    });

    /// <summary>
    /// Frees what the group holds, not the group itself.
    /// </summary>
    internal static unsafe void DeleteNeoScheduleGroup(CNeoScheduleGroup* group)
    {
        // Does not free the group itself, so it serves both items inside an array block and groups
        // allocated on their own. The pointer must not be null.
        NativeDeleteArray(group->Label);
        group->Label = null;
        NativeDeleteArray(group->Schedule.DaysOfWeek.Items);
        group->Schedule.DaysOfWeek.Items = null;
        group->Schedule.DaysOfWeek.Count = 0;
        DeleteStringArray(&group->Compounds);
    }

    /// <summary>
    /// Frees each group's contents, then the item block, then the header; the caller's pointer is
    /// left as it is.
    /// </summary>
    internal static unsafe void DeleteNeoScheduleGroupArray(CNeoScheduleGroupArray* groups)
    {
        for (int i = 0; i < groups->Count; i++)
            DeleteNeoScheduleGroup(&groups->Items[i]);
        NativeDeleteArray(groups->Items);
        NativeDelete(groups, 16ul);
    }

    internal static unsafe void LinkInsertCachingLog(NeoInterface* link, int logType, sbyte* message, sbyte* details, int id) =>
        Call(link, n => n.InsertCachingLog(logType, message, details, id));

    internal static unsafe bool LinkDeleteCachingHistory(NeoInterface* link, _SYSTEMTIME* fromTime, _SYSTEMTIME* toTime) =>
        Call(link, n => n.DeleteCachingHistory(ManagedTime(fromTime), ManagedTime(toTime)));

    internal static unsafe void DeleteNeoGroups(CNeoGroupArray** groups)
    {
        if (*groups == null)
            return;
        // The items hold nothing that is freed here; only their block and the header are freed.
        NativeDeleteArray((*groups)->Items);
        NativeDelete(*groups, 16ul);
        *groups = null;
    }

    internal static unsafe void DeleteAcqFormArray(AcqFormArray* forms)
    {
        // Frees the item block and then the header, with no check for null.
        NativeDeleteArray(forms->Items);
        NativeDelete(forms, 16ul);
    }

    // ---- hub integration

    internal static unsafe sbyte* LinkGetIntegrationKey(NeoInterface* link, sbyte* integrationType) => CallString(link, n => n.GetIntegrationKey(integrationType));

    internal static unsafe bool LinkSetIntegrationKey(NeoInterface* link, sbyte* integrationType, sbyte* keyValue) => Call(link, n => n.SetIntegrationKey(integrationType, keyValue));

    internal static unsafe void LinkLoadNewDataFromReflex(NeoInterface* link) => Call(link, n => n.LoadNewDataFromReflex());

    internal static unsafe void LinkSetReflexSectionsAsProcessed(NeoInterface* link, AcqCIntArray* sections) => Call(link, n => n.SetReflexSectionsAsProcessed(sections));

    /// <summary>
    /// Takes plain tuples so both hub calls can share one native layout. Name and Data become
    /// separate strings, and null stays null.
    /// </summary>
    static unsafe IntPtr NativeImport(List<(int Id, int Type, string Name, string Data)> sources)
    {
        var import = (CIntegrationImport*)NativeNew((ulong)sizeof(CIntegrationImport));
        import->Count = sources.Count;
        import->Items = NewArray<CImportSource>(sources.Count);
        for (int i = 0; i < sources.Count; i++)
        {
            import->Items[i].Id = sources[i].Id;
            import->Items[i].Type = sources[i].Type;
            import->Items[i].Name = UnManagedString(sources[i].Name);
            import->Items[i].Data = UnManagedString(sources[i].Data);
        }
        return (IntPtr)import;
    }

    /// <summary>
    /// The hub sections not yet processed, downloading the latest first when loadnew is set.
    /// </summary>
    internal static unsafe CIntegrationImport* LinkReflexImport(NeoInterface* link, bool loadnew) => (CIntegrationImport*)Call(link, n =>
    {
        // A null definition gives a null pointer.
        ImportDefinition definition = n.ReflexImport(loadnew);
        return definition == null ? IntPtr.Zero : NativeImport(definition.Sources.Select(s => (s.Id, (int)s.Type, s.Name, s.Data)).ToList());
    });

    /// <summary>
    /// Each hub section's id and type, under the import source's name.
    /// </summary>
    internal static unsafe CIntegrationImport* LinkGetReflexImportDefinition(NeoInterface* link) => (CIntegrationImport*)Call(link, n =>
    {
        var source = n.GetReflexImportDefinition();
        // Every item carries the import source's name and a null Data. The section key becomes the
        // Id, and its value becomes the int Type.
        return source == null ? IntPtr.Zero : NativeImport(source.Sections.Select(s => (s.Key, (int)s.Value, source.Name, (string)null)).ToList());
    });

    internal static unsafe void DeleteImport(CIntegrationImport** import)
    {
        // *import must not be null. Each item's strings are freed, then the item block and the
        // header, and the caller's pointer is cleared.
        for (int i = 0; i < (*import)->Count; i++)
        {
            NativeDeleteArray((*import)->Items[i].Name);
            NativeDeleteArray((*import)->Items[i].Data);
        }
        NativeDeleteArray((*import)->Items);
        NativeDelete(*import, 16ul);
        *import = null;
    }

    internal static unsafe void DeleteImportSource(CImportSource* source)
    {
        NativeDeleteArray(source->Name);
        NativeDeleteArray(source->Data);
        // Frees the source block itself as well, so it suits a source allocated on its own rather
        // than an item inside an import's block.
        NativeDelete(source, (ulong)sizeof(CImportSource));
    }

    // ---- bulk import

    static unsafe List<NeoFieldDefinition> ManagedFields(CNeoFieldsArray* fields)
    {
        var managed = new List<NeoFieldDefinition>();
        for (int i = 0; i < fields->Count; i++)
        {
            CNeoField* field = &fields->Items[i];
            // The flags are bytes, and any nonzero value means true; Type is passed through int to
            // ElementType.
            managed.Add(new NeoFieldDefinition
            {
                Name = ManagedString(field->Name), Type = (ElementType)(int)field->Type, Size = field->Size, Description = ManagedString(field->Description),
                IsNaturalKeyField = field->IsNaturalKeyField != 0, IsUniqueIdField = field->IsUniqueIdField != 0, IsVirtual = field->IsVirtual != 0
            });
        }
        return managed;
    }

    /// <summary>
    /// A table with a column for each field and a row for each native row; a row's values are
    /// taken in field order.
    /// </summary>
    static unsafe DataTable ManagedTable(CNeoFieldsArray* fields, CNeoVariantData* data)
    {
        var table = new DataTable();
        for (int i = 0; i < fields->Count; i++)
            table.Columns.Add(ManagedString(fields->Items[i].Name), GetObjectType(fields->Items[i].Type));
        // A null data pointer gives a table with columns but no rows.
        for (int r = 0; data != null && r < data->Count; r++)
        {
            DataRow row = table.NewRow();
            // A row's values past the last column are ignored, and missing ones stay at the column
            // default: with 3 fields and 2 values, the third cell is DBNull.
            for (int c = 0; c < data->Rows[r].Count && c < table.Columns.Count; c++)
                row[c] = ManagedValue(&data->Rows[r].Values[c]);
            table.Rows.Add(row);
        }
        return table;
    }

    static unsafe object ManagedValue(CNeoVariant* value)
    {
        // The null flag is checked before the type, so a null of any type becomes DBNull.
        if (value->IsNull != 0)
            return DBNull.Value;
        switch (value->Type)
        {
            case NeoTypes.ElementType.DateTime:
                // A zero date also becomes DBNull.
                return (object)ManagedTime(&value->DateTime) ?? DBNull.Value;
            case NeoTypes.ElementType.Integer:
                return value->Integer;
            case NeoTypes.ElementType.Long:
                return value->Long;
            case NeoTypes.ElementType.Double:
                return value->Double;
            case NeoTypes.ElementType.Boolean:
                return value->Boolean != 0;
            default:
                // Any other type is read as a string, and a null string becomes DBNull.
                return (object)ManagedString(value->String) ?? DBNull.Value;
        }
    }

    /// <summary>
    /// The fields are read twice: once for the definitions and once for the table's columns.
    /// </summary>
    internal static unsafe bool LinkInsertBulkData(NeoInterface* link, sbyte* tableName, CNeoFieldsArray* fields, CNeoVariantData* data) =>
        Call(link, n => n.InsertBulkData(tableName, ManagedFields(fields), ManagedTable(fields, data)));

    internal static unsafe bool LinkEndBulkImport(NeoInterface* link, bool commit) => Call(link, n => n.EndBulkImport(commit));

    internal static unsafe sbyte* LinkGetBulkImportError(NeoInterface* link) => CallString(link, n => n.GetBulkImportError());

    internal static unsafe void LinkSetBulkImportConnection(NeoInterface* link, sbyte* dataStoreName, bool isTrusted, sbyte* userName, sbyte* password, sbyte* server, sbyte* database) =>
        Call(link, n => n.SetBulkImportConnection(dataStoreName, isTrusted, userName, password, server, database));

    /// <summary>
    /// Frees the fields' strings and the item block, leaving the header empty.
    /// </summary>
    internal static unsafe void DeleteNeoFieldArray(CNeoFieldsArray* fields)
    {
        // fields must not be null. Only the names and descriptions are separate blocks.
        for (int i = 0; i < fields->Count; i++)
        {
            NativeDeleteArray(fields->Items[i].Name);
            NativeDeleteArray(fields->Items[i].Description);
        }
        NativeDeleteArray(fields->Items);
        // Clearing the header makes a repeated call free nothing.
        fields->Items = null;
        fields->Count = 0;
    }

    /// <summary>
    /// Frees the rows' strings, the rows and the row block, leaving the header empty.
    /// </summary>
    internal static unsafe void DeleteResults(CNeoVariantData* data)
    {
        for (int r = 0; r < data->Count; r++)
        {
            for (int c = 0; c < data->Rows[r].Count; c++)
            {
                // Only non-null string values own a block; other types hold their value inside the
                // variant.
                if (data->Rows[r].Values[c].Type == NeoTypes.ElementType.String && data->Rows[r].Values[c].IsNull == 0)
                    NativeDeleteArray(data->Rows[r].Values[c].String);
            }
            // Each row's value block is freed after its strings, and the row block is freed last.
            NativeDeleteArray(data->Rows[r].Values);
        }
        NativeDeleteArray(data->Rows);
        data->Rows = null;
        data->Count = 0;
    }

    // ---- metrics

    /// <summary>
    /// The parameters are name and value pairs.
    /// </summary>
    internal static unsafe void LinkRecordMetric(NeoInterface* link, sbyte* name, AcqCParamArray* parameters) => Call(link, n =>
    {
        var records = new Dictionary<string, string>();
        // Step i reads item 2i as a name and item 2i+1 as its value, so Count steps span twice
        // Count items. A repeated name keeps its last value.
        for (int i = 0; parameters != null && i < parameters->Count; i++)
            records[ManagedString(parameters->Items[2 * i])] = ManagedString(parameters->Items[2 * i + 1]);
        n.RecordMetric(name, records);
    });

    // ---- licensing

    internal static unsafe bool LinkLoginToLicenseServer(NeoInterface* link, bool storedOnly, bool ignoreStored) => Call(link, n => n.LoginToLicenseServer(storedOnly, ignoreStored));

    /// <summary>
    /// Licence calls that return text give a null pointer on a closed link or an exception, and
    /// those that return a boolean give false.
    /// </summary>
    internal static unsafe sbyte* LinkHasAvailableLicence(NeoInterface* link, sbyte* licenceType) => CallString(link, n => n.HasAvailableLicence(licenceType));

    internal static unsafe sbyte* LinkGetLicenceError(NeoInterface* link) => CallString(link, n => n.GetLicenceError());

    internal static unsafe sbyte* LinkGenerateLicenceRequest(NeoInterface* link) => CallString(link, n => n.GenerateLicenceRequest());

    internal static unsafe sbyte* LinkRequestLicence(NeoInterface* link, sbyte* licenceType, bool consume) => CallString(link, n => n.RequestLicence(licenceType, consume));

    internal static unsafe sbyte* LinkGetCheckedOutLicence(NeoInterface* link, sbyte* licenceType) => CallString(link, n => n.GetCheckoutLicence(licenceType));

    internal static unsafe bool LinkIsLicenceValid(NeoInterface* link, sbyte* licenceId) => Call(link, n => n.IsLicenceValid(licenceId));

    internal static unsafe sbyte* LinkCheckoutLicence(NeoInterface* link, sbyte* licenceType, int days) => CallString(link, n => n.CheckoutLicence(licenceType, days));

    internal static unsafe bool LinkReleaseCheckedOutLicence(NeoInterface* link) => Call(link, n => n.ReleaseCheckedOutLicence());

    internal static unsafe bool LinkInstallLicence(NeoInterface* link, sbyte* licencedata) => Call(link, n => n.InstallLicence(licencedata));

    internal static unsafe bool LinkReleaseLicence(NeoInterface* link, sbyte* licenceId) => Call(link, n => n.ReleaseLicence(licenceId));

    internal static unsafe void LinkSetLicenceLogin(NeoInterface* link, sbyte* user, sbyte* password) => Call(link, n => n.SetLicenceLogin(user, password));

    internal static unsafe void LinkRefreshLicence(NeoInterface* link) => Call(link, n => n.RefreshLicence());

    internal static unsafe void LinkDropAuthorisation(NeoInterface* link) => Call(link, n => n.DropAuthorisation());

    internal static unsafe sbyte* LinkGetComputerId(NeoInterface* link) => CallString(link, n => n.GetComputerId());

    internal static unsafe sbyte* LinkGetAvailableLicenceType(NeoInterface* link) => CallString(link, n => n.GetAvailableLicenceType());

    internal static unsafe bool LinkIsCheckedOut(NeoInterface* link, sbyte* licenceId) => Call(link, n => n.IsCheckedOut(licenceId));

    /// <summary>
    /// A closed link or an exception gives 0.
    /// </summary>
    internal static unsafe int LinkRemainingTime(NeoInterface* link, sbyte* licenceId) => Call(link, n => n.RemainingTime(licenceId));

    /// <summary>
    /// A licence with no expiry gives a zero date.
    /// </summary>
    internal static unsafe void LinkExpiryTime(NeoInterface* link, sbyte* licenceId, _SYSTEMTIME* time)
    {
        *time = NativeTime(Call(link, n => n.ExpiryTime(licenceId)));
    }
}
