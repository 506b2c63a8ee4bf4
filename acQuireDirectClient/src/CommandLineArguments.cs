using System.Text.RegularExpressions;

namespace acQuireDirectClient
{
    /// <summary>
    /// Command-line switches by name, in any letter case: "-port 5000", "/port:5000" and
    /// "--port=5000" all give "5000" for "port". A switch with no value gives "true"; an absent
    /// one gives null.
    /// </summary>
    public class CommandLineArguments
    {
        static readonly Regex Switch = new Regex(@"^(--|-|/)([A-Za-z_]\w*)([=:](.*))?$");
        readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public CommandLineArguments(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Match m = Switch.Match(args[i]);
                if (!m.Success)
                    continue;
                if (m.Groups[3].Success)
                    values[m.Groups[2].Value] = m.Groups[4].Value;
                else if (i + 1 < args.Length && !Switch.IsMatch(args[i + 1]))
                    values[m.Groups[2].Value] = args[++i];
                else
                    values[m.Groups[2].Value] = "true";
            }
        }

        public string this[string name] => values.TryGetValue(name, out string value) ? value : null;
    }
}
