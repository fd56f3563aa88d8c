using System;
using System.IO;
using Xunit;

// The library keeps its install state in static members, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PEMSCommon.Tests
{
    /// <summary>
    /// A throwaway folder for one test, removed again at its end.
    /// </summary>
    public class TestDir : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "pems-" + Guid.NewGuid().ToString("N"));

        public TestDir()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name, string text = null)
        {
            string full = System.IO.Path.Combine(Path, name);
            if (text != null)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(full));
                System.IO.File.WriteAllText(full, text);
            }
            return full;
        }

        public void Dispose()
        {
            if (Directory.Exists(Path))
                Directory.Delete(Path, true);
        }
    }
}
