// Stand-in for WMI (System.Management), which Mono does not implement. It is not WMI: it answers
// "SELECT * FROM Class" from a plain data file per WMI class, Class.txt, in the folder named by
// the setting GARRATO_WMI_DATA (default: the wmi folder beside the program). A file holds
// property=value lines, with a blank line between objects; a class without a file has no objects.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private string _Class;

        public ManagementObjectSearcher(string Scope, string Query)
        {
            _Class = Query.Substring(Query.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim().Split(' ')[0];
        }

        public ManagementObject[] Get()
        {
            string Folder = Environment.GetEnvironmentVariable("GARRATO_WMI_DATA");
            if (string.IsNullOrEmpty(Folder))
                Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi");
            string File = Path.Combine(Folder, _Class + ".txt");
            if (!System.IO.File.Exists(File))
                return new ManagementObject[0];
            return System.IO.File.ReadAllText(File).Replace("\r", "").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(Block => new ManagementObject(Block.Split('\n').Select(Line => Line.Split(new[] { '=' }, 2)).Where(Pair => Pair.Length == 2).ToDictionary(Pair => Pair[0].Trim(), Pair => Pair[1].Trim())))
                .ToArray();
        }
    }

    public class ManagementObject
    {
        private Dictionary<string, string> _Properties;

        internal ManagementObject(Dictionary<string, string> Properties)
        {
            _Properties = Properties;
        }

        /// <summary>
        /// The property's value; null when the object has no such property.
        /// </summary>
        public object GetPropertyValue(string PropertyName)
        {
            string Value;
            return _Properties.TryGetValue(PropertyName, out Value) ? Value : null;
        }
    }
}
