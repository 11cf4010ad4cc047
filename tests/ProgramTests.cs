/*
 * Runs the built program under mono with a path that does not exist. It checks that an error line
 * naming the path is written, and that the window stays open afterwards.
 */
using System.Diagnostics;
using Xunit;

namespace SeldaVio.MEX.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void StartReportsAPathThatCannotBeParsed()
        {
            string exe = typeof(SeldaVio.MEX.Explorer.FileExplorer).Assembly.Location;
            // The path is quoted so that spaces in the assembly location survive.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + exe + "\" /no/such/folder");
            start.UseShellExecute = false;
            start.RedirectStandardError = true;
            using (Process mex = Process.Start(start))
            {
                string line = mex.StandardError.ReadLine();
                // The window should still be running after three seconds, so the process is killed
                // before the assertions run.
                bool exited = mex.WaitForExit(3000);
                if (!exited)
                    mex.Kill();
                Assert.Contains("cannot open \"/no/such/folder\"", line);
                Assert.False(exited);
            }
        }
    }
}
