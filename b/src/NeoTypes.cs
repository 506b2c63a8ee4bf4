/// <summary>
/// The native side's enumerations. ElementType keeps the values of NeoConnection.ElementType,
/// and the statuses follow the order of the library's job and task statuses, so each converts by
/// value.
/// </summary>
internal static class NeoTypes
{
    internal enum ElementType { None = 0, String = 1, DateTime = 2, Integer = 4, Double = 8, Boolean = 16, Long = 256 }

    internal enum JobStatus { Queued, Running, Completed, Failed, Cancelled }

    internal enum JobTaskStatus { Pending, Running, Completed, Failed, Skipped }
}

internal enum CMailTemplateStatus { Active, Disabled }
