// Stand-in for BepInEx.Logging's ManualLogSource: log lines written to the console as "[Level  : source] message".
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        private void Write(string level, object data)
        {
            Console.Out.WriteLine($"[{level,-7}: {SourceName}] {data}");
        }
    }
}
