namespace NeoConnection
{
    /// <summary>
    /// Where the product keeps its data (logs among them), under the user's local application data.
    /// </summary>
    static class SystemInformation
    {
        public static string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "acQuire");
    }
}
