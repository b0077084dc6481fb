// Stand-in for the System.Management members that ProcessExecutor calls, for where the OS is not Windows
// (Mono's System.Management throws NotImplementedException): it answers
// "Select * From Win32_Process Where ParentProcessID=N" from /proc. Its objects hold no handle: Dispose has nothing to release.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex QUERY = new Regex(@"^Select \* From Win32_Process Where ParentProcessID\s*=\s*(\d+)$", RegexOptions.IgnoreCase);

        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            var match = QUERY.Match(query.Trim());
            if (!match.Success)
            {
                throw new NotSupportedException("Only the children of a process can be queried: " + query);
            }
            int parentId = int.Parse(match.Groups[1].Value);

            var children = new List<ManagementObject>();
            foreach (string folder in Directory.GetDirectories("/proc"))
            {
                if (!int.TryParse(Path.GetFileName(folder), out int processId))
                {
                    continue;
                }

                string stat;
                try
                {
                    stat = File.ReadAllText(Path.Combine(folder, "stat"));
                }
                catch (IOException)
                {
                    // the process ended meanwhile
                    continue;
                }

                // "pid (name) state ppid ...": the name may hold spaces and parentheses, so count from the last ')'.
                string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
                if (int.Parse(fields[1]) == parentId)
                {
                    children.Add(new ManagementObject(processId));
                }
            }
            return new ManagementObjectCollection(children);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> found)
        {
            objects = found;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject(int processId)
        {
            properties["ProcessID"] = processId;
        }

        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }

        public void Dispose()
        {
        }
    }
}
