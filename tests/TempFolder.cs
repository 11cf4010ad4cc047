using System;
using System.IO;
using System.Windows.Forms;
using SeldaVio.MEX.Explorer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SeldaVio.MEX.Tests
{
    /// <summary>
    /// A folder made for one test (a.txt, .hidden, sub/inner), removed afterwards.
    /// </summary>
    public class TempFolder : IDisposable
    {
        public readonly string Path =
            System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mex-" + Guid.NewGuid().ToString("N"));

        public TempFolder()
        {
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "sub", "inner"));
            File.WriteAllText(System.IO.Path.Combine(Path, "a.txt"), "12345");
            File.WriteAllText(System.IO.Path.Combine(Path, ".hidden"), "");
        }

        internal ExplorerFolder Open(string relative = "")
        {
            return ExplorerFolder.FromParsingDisplayName(IntPtr.Zero, System.IO.Path.Combine(Path, relative));
        }

        /// <summary>
        /// Runs the message loop until the condition holds, at most for the given time.
        /// </summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
