/*
 * End-to-end start tests: with a connected headset, the launcher starts the xrostellalinkserver
 * child and takes it down on quit; with status 0, it shows the headset dimmed with connect text.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Launcher.Tests
{
    [Collection("launcher")]
    public class StartTests
    {
        /// <summary>
        /// A process counts as alive while its /proc entry exists, so this check works only on
        /// Linux.
        /// </summary>
        static bool Alive(int pid) => Directory.Exists("/proc/" + pid);

        [Fact]
        public void StartsWithTheServerShowsTheConnectedHeadsetAndQuitsWithIt()
        {
            using (var run = new LauncherRun("status=1\nrun_status=1\nvolume=0.4\nluminance=3\n"))
            {
                run.Until("Slider slider=0.4");
                run.Send("wait 1");
                var home = run.Tree("Canvas/Home");
                Assert.Contains("Hmd alpha=1", home);
                Assert.DoesNotContain("ConnectText", home);
                int server = run.ChildPid("xrostellalinkserver");
                Assert.True(server > 0 && Alive(server), run.Log);

                Assert.Equal(0, run.Quit());
                // The server gets up to five seconds, 50 polls of 100 ms, to exit after the
                // launcher quits.
                for (int i = 0; i < 50 && Alive(server); i++) Thread.Sleep(100);
                Assert.False(Alive(server));
            }
        }

        [Fact]
        public void ShowsTheHeadsetDisconnectedWithStatus0()
        {
            using (var run = new LauncherRun("status=0\nvolume=0.4\n"))
            {
                run.Until("Hmd alpha=0.38");
                Assert.Contains("ConnectText text=", run.Tree("Canvas/Home"));
            }
        }
    }
}
