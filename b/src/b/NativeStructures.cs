/*
 * Defines the managed side of a mixed native module. It has two exception types that report a
 * failed module load, and a stack of handlers that runs when the application domain unloads or the
 * process exits. The rest are fixed-size value types whose layouts match native structures passed
 * by pointer. ModuleUninitializer builds its only instance in its static constructor, which
 * subscribes one handler to both DomainUnload and ProcessExit. Handlers pushed later through
 * AddHandler run under the same lock when either event fires. Most Acq and CNeo array structs pair
 * a pointer to a native block with a Count, and reads through the pointer must stay within Count
 * elements.
 */
namespace b {
    [System.Serializable()]
    internal class ModuleLoadException : System.Exception
    {
        /// <summary>
        /// Message text for a second exception raised after the one that stopped the module from
        /// loading. It ends in a newline, so any text appended to it starts on its own line.
        /// </summary>
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Serialization constructor. It only forwards to Exception, which restores the message,
        /// inner exception and stack trace from info.
        /// </summary>
        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context)
        {
        }

        /// <summary>
        /// The primary cause is kept as InnerException.
        /// </summary>
        public ModuleLoadException(string message, System.Exception innerException) : 
                base(message, innerException)
        {
        }

        public ModuleLoadException(string message) : 
                base(message)
        {
        }
    }


    /// <summary>
    /// Carries two failures: the primary one as InnerException and a later one as NestedException.
    /// Both appear in ToString and both travel through serialization.
    /// </summary>
    [System.Serializable()]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// {0} is the runtime type, {1} the message, {2} the primary exception's text and {3} the
        /// nested exception's text. Each exception is fenced by start and end markers, so the two
        /// stack traces stay apart in a log.
        /// </summary>
        private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

        // Fields
        private System.Exception _nestedException;

        protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : 
                base(info, context)
        {
            // Reads back the entry GetObjectData stores under the key "NestedException". The key
            // must match in both places, or GetValue throws because the entry is missing.
            this.NestedException = (System.Exception)info.GetValue("NestedException", typeof(System.Exception));
        }

        public ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : 
                base(message, innerException)
        {
            this.NestedException = nestedException;
        }
        public System.Exception NestedException
        {
            get
            {
                return this._nestedException;
            }
            set
            {
                this._nestedException = value;
            }
        }

        /// <summary>
        /// Builds the report by putting four strings into formatString, with every null part
        /// replaced by an empty string. A missing inner or nested exception therefore leaves its
        /// fenced section empty instead of printing nothing at all. Example: with NestedException
        /// null, the output still holds both nested markers with one empty line between them.
        /// </summary>
        public override string ToString()
        {
            string nestedText;
            string text;
            if (this.InnerException != null)
            {
                text = this.InnerException.ToString();
            }
            else
            {
                text = string.Empty;
            }

            if (this.NestedException != null)
            {
                nestedText = this.NestedException.ToString();
            }
            else
            {
                nestedText = string.Empty;
            }

            object[] args = new object[4];
            // The Type object is formatted through its ToString, which gives the full type name.
            args[0] = this.GetType();
            string message;
            if (this.Message != null)
            {
                message = this.Message;
            }
            else
            {
                message = string.Empty;
            }

            args[1] = message;
            if (text == null)
            {
                text = string.Empty;
            }

            args[2] = text;
            // From here text is reused to carry the nested exception's text into args[3]. Its
            // earlier value, the inner exception's text, is already stored in args[2].
            if (nestedText != null)
            {
                text = nestedText;
            }
            else
            {
                text = string.Empty;
            }

            args[3] = text;
            return string.Format(formatString, args);
        }

        [System.Security.SecurityCritical()]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Runs after the base class has written the standard exception fields. It adds
            // NestedException under the key that the serialization constructor reads.
            info.AddValue("NestedException", this.NestedException, typeof(System.Exception));
        }
    }

    /// <summary>
    /// A stack of EventHandler delegates that run when the application domain unloads or the
    /// process exits. Because it derives from Stack, the walk visits handlers newest first, in the
    /// reverse of the order they were added.
    /// </summary>
    internal class ModuleUninitializer : System.Collections.Stack
    {

        [System.Security.SecuritySafeCritical()]
        internal void AddHandler(System.EventHandler handler)
        {
            // Monitor.Enter sets lockTaken only once the lock is held. The finally block therefore
            // releases the lock only if it was really acquired, even when Enter itself is
            // interrupted.
            bool lockTaken = false;
            // Marks the following try as a constrained execution region, so the runtime prepares
            // its finally code ahead of time and the lock release can still run under resource
            // pressure.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Prepares the handler's target method now, so invoking it later during unload
                // does not first have to compile it.
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
                // The push happens under the same lock that SingletonDomainUnload holds while it
                // walks the stack. A push from another thread therefore cannot change the stack in
                // the middle of the walk.
                this.Push(handler);
            }
            finally
            {
                if (lockTaken) {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

        // Fields
        private static object @lock;

        /// <summary>
        /// The one instance, created by the static constructor. The constructor is private, so no
        /// other instance can be made.
        /// </summary>
        internal static ModuleUninitializer _ModuleUninitializer;

        // Methods
        [System.Security.SecurityCritical()]
        static ModuleUninitializer()
        {
            // The lock is assigned before the instance is created, so it is in place before any
            // AddHandler call or unload event can reach it.
            ModuleUninitializer.@lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        [System.Security.SecuritySafeCritical()]
        private ModuleUninitializer()
        {
            // One delegate is attached to both DomainUnload and ProcessExit, so the registered
            // handlers run on each of those events that fires.
            System.EventHandler handler = new System.EventHandler(this.SingletonDomainUnload);
            System.AppDomain.CurrentDomain.DomainUnload += handler;
            System.AppDomain.CurrentDomain.ProcessExit += handler;
        }

        [System.Security.SecurityCritical()]
        [System.Runtime.ConstrainedExecution.PrePrepareMethod()]
        private void SingletonDomainUnload(object source, System.EventArgs arguments)
        {
            // Invokes every pushed handler, newest first, passing on the event's source and
            // arguments. An exception from one handler ends the walk and leaves the older handlers
            // uncalled, but the finally blocks still dispose the enumerator and release the lock.
            bool lockTaken = false;
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
                System.Threading.Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
                // Handlers must not call AddHandler. Monitor lets the same thread re-enter the
                // lock, so such a push would change the stack during the walk and make the next
                // MoveNext throw.
                System.Collections.IEnumerator enumerator = this.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((System.EventHandler)enumerator.Current)(source, arguments);
                    }
                }
                finally
                {
                    // The non-generic enumerator is not declared IDisposable, so the cast is
                    // checked before Dispose is called.
                    System.IDisposable disposable = enumerator as System.IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(ModuleUninitializer.@lock);
                }
            }
        }

    }
}


/// <summary>
/// Only the size, 36 bytes, is fixed here. The one named field covers the first 8 bytes; the rest
/// can be reached only through pointers or by native code.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct NativeBlock36
{
    long _data;
}


/// <summary>
/// Like NativeBlock36 but 38 bytes, a size that is not a multiple of 8, so it must stay exactly as
/// written.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=38)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct NativeBlock38
{
    long _data;
}


/// <summary>
/// 12 bytes, of which the int field names only the first 4.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=12)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct NativeBlock12
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct AFX_EXCEPTION_LINK
{
    long _data;
}


/// <summary>
/// Items points to Count native ints. The sequential layout puts Items at offset 0 and Count at 8,
/// which matches the native layout only where pointers are 8 bytes wide.
/// Neo.SetReflexSectionsAsProcessed passes one of these to Module1.CopyIntArray.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct AcqCIntArray
{
    internal int* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct AcqCParamArray
{
    /// <summary>Count name and value pairs: Items holds 2 * Count strings, each name followed by its value.</summary>
    internal sbyte** Items;
    internal int Count;
}


/// <summary>
/// Count pointers to narrow, zero-terminated strings. CNeoAutomationTaskRun and CNeoScheduleGroup
/// embed this struct by value, so its 16 bytes count toward their declared sizes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct AcqCStringArray
{
    internal sbyte** Items;
    internal int Count;
}


/// <summary>
/// Items points to Count consecutive 48-byte AcqFormDef values, so element i starts 48 * i bytes
/// past Items. For example, element 2 starts at byte 96.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct AcqFormArray
{
    internal AcqFormDef* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct AcqFormDef
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CFileException
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CImportObject
{
    long _data;
}


/// <summary>
/// Id and Type take bytes 0 to 7 and the two pointers bytes 8 to 23. Size 40 keeps 16 more unnamed
/// bytes, which every copy of the struct still carries.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CImportSource
{
    internal int Id;
    internal int Type;
    internal sbyte* Name;
    internal sbyte* Data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CIntegrationImport
{
    /// <summary>
    /// Elements step by CImportSource's full 40 bytes, not by the 24 bytes its named fields cover,
    /// so indexing Items stays in line with the native array.
    /// </summary>
    internal CImportSource* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CMutex
{
    long _data;
}


/// <summary>
/// The named fields end at byte 36: Id at 0, the two string pointers at 8 and 16, Tasks at 24 and
/// TaskCount at 32. Size 248 keeps the remaining native bytes, so an array of jobs steps by 248
/// bytes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=248)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CNeoAutomationJob
{
    internal int Id;
    internal sbyte* Name;
    internal sbyte* Description;
    internal CNeoAutomationTask* Tasks;
    /// <summary>
    /// The number of 64-byte CNeoAutomationTask entries at Tasks.
    /// </summary>
    internal int TaskCount;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoAutomationJobArray
{
    internal CNeoAutomationJob* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=80)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CNeoAutomationJobRun
{
    internal int JobRunId;
    internal int JobId;
    internal NeoTypes.JobStatus Status;
    /// <summary>
    /// StartTime and EndTime are embedded by value as 16-byte _SYSTEMTIME blocks, not held as
    /// pointers.
    /// </summary>
    internal _SYSTEMTIME StartTime;
    internal _SYSTEMTIME EndTime;
    /// <summary>
    /// Points to TaskRunCount CNeoAutomationTaskRun entries, each 96 bytes.
    /// </summary>
    internal CNeoAutomationTaskRun* TaskRuns;
    internal int TaskRunCount;
    internal sbyte* JobName;
    internal sbyte* Details;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoAutomationJobRunHistory
{
    internal CNeoAutomationJobRun* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoAutomationTask
{
    internal int Id;
    internal sbyte* Name;
    internal sbyte* TaskType;
    internal sbyte* Parameters;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=96)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CNeoAutomationTaskRun
{
    internal int TaskId;
    internal NeoTypes.JobTaskStatus Status;
    /// <summary>
    /// LogKeys and LogMessages are both held by value, 16 bytes each, inside the 96-byte record.
    /// Each has its own Count.
    /// </summary>
    internal AcqCStringArray LogKeys;
    internal AcqCStringArray LogMessages;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CNeoDataStoresArray
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=32)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoField
{
    /// <summary>
    /// Name and Description are narrow, zero-terminated strings.
    /// </summary>
    internal sbyte* Name;
    internal NeoTypes.ElementType Type;
    internal int Size;
    internal sbyte* Description;
    /// <summary>
    /// The three flags are declared as byte rather than bool. This keeps the struct blittable and
    /// makes each flag exactly one byte, as on the native side.
    /// </summary>
    internal byte IsNaturalKeyField;
    internal byte IsUniqueIdField;
    internal byte IsVirtual;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoFieldsArray
{
    internal CNeoField* Items;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoGroupArray
{
    /// <summary>
    /// Items is untyped, so the element type and stride must come from whatever code fills the
    /// array.
    /// </summary>
    internal void* Items;
    internal int Count;
}


/// <summary>
/// Neo.SendEmail receives this struct by pointer and converts it through Module1.GetMailModel
/// before sending.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=96)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoMailTemplate
{
    internal int Id;
    internal CMailTemplateStatus Status;
    internal sbyte* Name;
    internal sbyte* ToAddresses;
    internal sbyte* Subject;
    internal sbyte* Body;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoMailTemplateArray
{
    internal CNeoMailTemplate* Items;
    internal int Count;
}


/// <summary>
/// Enabled sits at byte 0, IntervalMinutes at 4 and Start at 8 to 23. DaysOfWeek aligns to 8 and
/// takes bytes 24 to 39. Size 136 carries 96 further unnamed bytes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=136)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CNeoSchedule
{
    internal byte Enabled;
    internal int IntervalMinutes;
    internal _SYSTEMTIME Start;
    internal AcqCIntArray DaysOfWeek;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=200)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct CNeoScheduleGroup
{
    internal int Id;
    internal sbyte* Label;
    /// <summary>
    /// The whole 136-byte CNeoSchedule is embedded by value. Any change to its size shifts
    /// Compounds and changes this struct's layout.
    /// </summary>
    internal CNeoSchedule Schedule;
    internal AcqCStringArray Compounds;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoScheduleGroupArray
{
    internal CNeoScheduleGroup* Items;
    internal int Count;
}


/// <summary>
/// A tagged union. Type says which of the overlapping members at offset 8 holds the value, and
/// IsNull marks an absent value whatever Type says. Reading a member other than the one Type
/// selects reinterprets the same bytes: a Double stored there and read as Integer yields its first
/// 4 bytes. Size 24 is 8 header bytes plus 16 for the largest member, the _SYSTEMTIME. The String
/// pointer can share the offset only because it is an unmanaged pointer, not an object reference.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoVariant
{
    [System.Runtime.InteropServices.FieldOffset(0)] internal NeoTypes.ElementType Type;
    /// <summary>
    /// Only one byte wide, so bytes 5 to 7 are padding before the value.
    /// </summary>
    [System.Runtime.InteropServices.FieldOffset(4)] internal byte IsNull;
    [System.Runtime.InteropServices.FieldOffset(8)] internal long Long;
    [System.Runtime.InteropServices.FieldOffset(8)] internal int Integer;
    [System.Runtime.InteropServices.FieldOffset(8)] internal double Double;
    [System.Runtime.InteropServices.FieldOffset(8)] internal byte Boolean;
    [System.Runtime.InteropServices.FieldOffset(8)] internal sbyte* String;
    [System.Runtime.InteropServices.FieldOffset(8)] internal _SYSTEMTIME DateTime;
}


/// <summary>
/// One row of Count variants. Values and Count fill bytes 0 to 11, and Size 24 leaves bytes 16 to
/// 23 unnamed.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoVariantArray
{
    internal CNeoVariant* Values;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct CNeoVariantData
{
    /// <summary>
    /// A table: Rows points to Count rows of 24 bytes each, and each row points to its own block of
    /// 24-byte CNeoVariant cells. The cell at row r, column c is Rows[r].Values[c].
    /// </summary>
    internal CNeoVariantArray* Rows;
    internal int Count;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CSingleLock
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=48)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CStdioFile
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CStringArray
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CSyncObject
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct CUIntArray
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct ICLRRuntimeHost
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct ICorRuntimeHost
{
    long _data;
}


/// <summary>
/// 8 bytes, the width of one pointer in a 64-bit process, which is all a COM interface occupies at
/// its start.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct IUnknown
{
    long _data;
}


/// <summary>
/// Invalid at offset 0 and LinkId at offset 4 together fill all 8 bytes.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
unsafe struct NeoInterface
{
    /// <summary>0 for a usable link.</summary>
    internal byte Invalid;
    /// <summary>The key of the link's Neo among the open links.</summary>
    internal int LinkId;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct _EXCEPTION_POINTERS
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct _GUID
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=64)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct _IMAGE_DOS_HEADER
{
    short _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=40)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct _RTL_CRITICAL_SECTION
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=24)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct _SECURITY_ATTRIBUTES
{
    long _data;
}


/// <summary>
/// Eight 16-bit fields in the order of the Windows SYSTEMTIME structure, exactly 16 bytes.
/// wDayOfWeek sits between month and day, so the fields cannot be filled in the order year, month,
/// day.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
unsafe struct _SYSTEMTIME
{
    internal short wYear;
    internal short wMonth;
    internal short wDayOfWeek;
    internal short wDay;
    internal short wHour;
    internal short wMinute;
    internal short wSecond;
    internal short wMilliseconds;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct __s_GUID
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct __std_exception_data
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct _s__RTTIBaseClassDescriptor
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=20)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct _s__RTTIClassHierarchyDescriptor
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=36)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct _s__RTTICompleteObjectLocator2
{
    int _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct NativeRecordA
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
[System.Runtime.CompilerServices.NativeCppClass()]
struct NativeRecordB
{
    long _data;
}


[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
struct tagTIMESTAMP_STRUCT
{
    int _data;
}

namespace b
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    struct LanguageSupport
    {
        long _data;
    }

}

namespace ATL
{
    /// <summary>
    /// The ATL structs follow the same pattern as the others: only the byte size is fixed, and a
    /// single long names the first 8 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=96)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    struct CAtlBaseModule
    {
        long _data;
    }


    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=72)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    struct CAtlComModule
    {
        long _data;
    }


    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=16)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    struct COleDateTime
    {
        long _data;
    }


    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size=8)]
    [System.Runtime.CompilerServices.NativeCppClass()]
    struct AtlRecord
    {
        long _data;
    }

}
