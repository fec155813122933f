/*
 * End-to-end tests that start the launcher through LauncherRun and drive it with text commands
 * such as wait, click, key, mouse and pointer. They check its widget tree dumps, its log and, for
 * the update check, the requests a WebStub records. The headset is controlled through a state file
 * of key=value lines that a test writes before or during a run. Text drops carriage returns so
 * multi-line expectations can be written with \n alone. The class is in the "launcher" collection,
 * so its tests run one at a time with the other tests of that collection.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>Server watch, the app update check, the other menu, the window, the keyboard and the
    /// small views, run from the program's start.</summary>
    [Collection("launcher")]
    public class ShellTests
    {
        static string Text(string tree) => tree.Replace("\r", "");

        [Fact]
        public void KillingTheServerQuitsAndAFailingStatusOpensTheDeviceAgain()
        {
            // Started with no state file, so the headset reader first reports that it has none.
            using (var run = new LauncherRun(null))
            {
                run.Send("wait 5");
                run.Logged("[sharphmd] reader open: no state file");
                // A failing status must make the reader open the device again, and this time it
                // finds the file.
                File.WriteAllText(run.HmdState, "status=-1\nvolume=0.4\n");
                run.Send("wait 0.5");
                run.Logged("[sharphmd] reader open: ok");
                // Once status is 1, the volume from the file shows on the slider.
                run.SetState("status", "1");
                run.Until("Slider slider=0.4");

                // Killing the server child must make the launcher quit on its own with exit code 0
                // and log Application.Quit; the test waits up to 30 seconds for the exit.
                int server = run.ChildPid("xrostellalinkserver");
                System.Diagnostics.Process.GetProcessById(server).Kill();
                run.SendOnly("wait 5");
                Assert.True(run.WaitForExit(30000), run.Log);
                Assert.Equal(0, run.ExitCode);
                Assert.Contains("Application.Quit", run.Log);
            }
        }

        /// <summary>
        /// Host and path of the version file as the web stub keys them, used both to set its answer
        /// and to count requests for it.
        /// </summary>
        const string VersionFile = "www.vendor.example/support/xrostella/public/software/ver.json";

        [Fact]
        public void ANewerVersionOpensTheDownloadPopupOnlineThenFromTheSavedCheck()
        {
            // A shared user-data folder carries the saved check from one run to the next.
            var dir = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "data", "XrostellaLink"));
            var saved = Path.Combine(dir, "data", "XrostellaLink", "Setting", "xlink_ver.dat");
            using (var web = new WebStub())
            {
                // 1.2.0 is above the launcher's own version, which the other-menu test expects to
                // be 1.0.0.
                web.Files[VersionFile] = "{\"version\":\"1.2.0\"}";
                using (var run = new LauncherRun("status=1\n", web: web.Base, dir: dir))
                {
                    // The popup fades in: alpha is 0 at first, about half after 0.5 s and 1 after
                    // another second.
                    run.Until("AppUpdate alpha=");
                    Assert.Contains("AppUpdate alpha=0", run.Tree("Popups"));
                    run.Send("wait 0.5");
                    Assert.Matches("AppUpdate alpha=0\\.[4-6]", run.Tree("Popups"));
                    run.Send("wait 1");
                    Assert.Contains("AppUpdate alpha=1\n", Text(run.Tree("Popups")));
                    // Download opens the product page, saves the checked version and closes the
                    // popup.
                    run.Send("click Popups/AppUpdate/Download");
                    run.Logged("Application.OpenURL https://www.vendor.example/support/xrostella/software/UH-VH1C/pc.html");
                    Assert.EndsWith("1.2.0", File.ReadAllText(saved).Trim());
                    Assert.DoesNotContain("AppUpdate", run.Tree("Popups"));
                }
                // Exactly one request for the version file reached the web in this run.
                Assert.Single(web.Requests.Where(r => r.StartsWith(VersionFile)));

                // Within 12 h the saved version is used without the web.
                using (var run = new LauncherRun("status=1\n", web: web.Base, dir: dir))
                {
                    // The popup still appears, now from the saved 1.2.0, and the request count
                    // stays at one.
                    run.Until("AppUpdate alpha=");
                    run.Logged("try GetTargetVersion offline");
                }
                Assert.Single(web.Requests.Where(r => r.StartsWith(VersionFile)));

                // After 12 h it asks the web again; a version not above this one opens nothing.
                File.WriteAllText(saved, DateTime.Now.AddHours(-13).ToString() + "\n1.2.0");
                web.Files[VersionFile] = "{\"version\":\"1.0.0\"}";
                using (var run = new LauncherRun("status=1\n", web: web.Base, dir: dir))
                {
                    run.Until("Slider slider=");
                    // Two seconds give the check time to finish. The count rises to 2, and 1.0.0,
                    // which is not above the current version, opens no popup.
                    run.Send("wait 2");
                    Assert.Equal(2, web.Requests.Count(r => r.StartsWith(VersionFile)));
                    Assert.DoesNotContain("AppUpdate", run.Tree("Popups"));
                }
            }
        }

        [Fact]
        public void TheOtherMenuOpensTheLicenceAndTheVersion()
        {
            // A first start: no user-data folder yet.
            using (var run = new LauncherRun("status=1\n"))
            {
                // The menu closes when License opens, and License's Close removes it.
                run.Send("click Canvas/Header/Menu");
                run.Send("click Popups/OtherTabPack/License");
                Assert.DoesNotContain("OtherTabPack", run.Tree("Popups"));
                Assert.Contains("License", run.Tree("Popups"));
                run.Send("click Popups/License/Close");
                Assert.DoesNotContain("License", run.Tree("Popups"));
                run.Send("click Canvas/Header/Menu");
                // In this fresh setup, the Steam API toggle shows On after one click.
                run.Send("click Popups/OtherTabPack/SteamApiToggle");
                Assert.Contains("SteamApiToggle button\n      On", Text(run.Tree("Popups")));
                run.Send("click Popups/OtherTabPack/AppVersion");
                // The version popup shows 1.0.0.
                Assert.Contains("Version text=\"1.0.0\"", run.Tree("Popups/AppVersion"));
                run.Send("click Popups/AppVersion/Close");
                run.Send("click Canvas/Header/Menu");
                // Background closes the menu and leaves only the ok entry under Popups.
                run.Send("click Popups/OtherTabPack/Background");
                Assert.Equal("Popups\nok\n", Text(run.Tree("Popups")));
            }
        }

        [Fact]
        public void TheWindowFollowsTheDpiItsCaptionAndTheGridMinimum()
        {
            // At 144 DPI the window is 1.5 times its 96 DPI size, so 1000x800 becomes 1500x1200.
            using (var run = new LauncherRun("status=1\n", env: new System.Collections.Generic.Dictionary<string, string> { ["WINDOWS_DPI"] = "144" }))
            {
                run.Send("wait 1.5");
                Assert.StartsWith("window 1500x1200", run.Tree());
                // The caption colour and two window-style changes must be logged by the native
                // window calls.
                run.Logged("[dwmapi] caption color F7F7F7");
                run.Logged("[user32] window style 0x000F0000");
                run.Logged("[user32] window style 0x00C40000");
            }
            using (var run = new LauncherRun("status=1\n", env: new System.Collections.Generic.Dictionary<string, string> { ["WINDOWS_DPI"] = "96" }))
            {
                run.Send("wait 1.5");
                Assert.StartsWith("window 1000x800", run.Tree());
                // Opening the store tab, whose grid has a minimum cell size, must not grow the
                // window beyond 1000x800.
                run.Send("click Canvas/Header/Tabs/StoreTab");
                run.Send("wait 1.5");
                Assert.StartsWith("window 1000x800", run.Tree());
            }
        }

        [Fact]
        public void ArrowKeysMoveTheHighlightAroundUnlessInputIsOff()
        {
            // The state file reports a running service and a pending headset update at step 0.
            using (var run = new LauncherRun("status=1\nrun_status=1\nvolume=0.4\nupgrade=1\nupgrade_step=0\n"))
            {
                // Highlighted returns the first line of the app menu dump marked gradient, which
                // is the item currently highlighted.
                string Highlighted() => Text(run.Tree("Canvas/Header/AppMenu")).Split('\n').First(l => l.Contains("gradient")).Trim();
                // VR starts highlighted; a left arrow moves to MENU, and two right arrows move
                // past VR to STORE.
                Assert.StartsWith("Text text=\"VR\"", Highlighted());
                run.Send("key LeftArrow");
                run.Send("wait 0.1");
                Assert.StartsWith("Text text=\"MENU\"", Highlighted());
                // The highlighted item's text carries the gradient, and a Marker sits under it.
                Assert.Contains("MENU button\n    Text text=\"MENU\" gradient\n    Marker", Text(run.Tree("Canvas/Header/AppMenu")));
                run.Send("key RightArrow");
                run.Send("wait 0.1");
                run.Send("key RightArrow");
                run.Send("wait 0.1");
                Assert.StartsWith("Text text=\"STORE\"", Highlighted());

                run.Until("Slider slider=0.4");
                // Starting a headset update from the device-info tab switches keyboard input off.
                run.Send("click Canvas/Header/Tabs/DeviceInfoTab");
                run.Send("wait 1.5");
                run.Send("click Canvas/DeviceInfo/Main/HmdUpdate");
                run.Send("wait 2.1");
                run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK");
                run.Send("wait 0.5");
                // While the update runs, a right arrow must leave STORE highlighted. The progress
                // text's alpha must be below full, with its first alpha hex digit between 0 and E.
                run.Send("key RightArrow");
                run.Send("wait 0.1");
                Assert.StartsWith("Text text=\"STORE\"", Highlighted());
                Assert.Matches("ProgressText text=\"アップデート中\" color=FFFFFF[0-9A-E]", run.Tree("Canvas/DeviceInfo/HmdUpdateNow"));
            }
        }

        [Fact]
        public void SmallViewsFollowTheirInput()
        {
            using (var web = new WebStub())
            using (var run = new LauncherRun("status=1\nrun_status=1\nvolume=0.4\n", web: web.Base))
            {
                // Home is on and Store is off, and each label has its own colour.
                var tabs = Text(run.Tree("Canvas/Header/Tabs"));
                Assert.Contains("HomeTab toggle=on image(off)\n    Label text=\"ホーム\" color=00FFFFFF", tabs);
                Assert.Contains("StoreTab toggle=off\n    Label text=\"ストア\" color=000000FF", tabs);

                // The explanation's video seeks back half its length at its loop point.
                run.Until("Slider slider=0.4");
                // After 11 seconds, the playback time is back at around five seconds.
                run.Send("wait 11");
                Assert.Contains("Video video=playing time=5.", run.Tree("Canvas/Home/Main/Controllers/Explanation"));

                // The PacMan dump must change within 0.3 s, so it is animating.
                var pacman = run.Tree("System/PacMan");
                run.Send("wait 0.3");
                Assert.NotEqual(pacman, run.Tree("System/PacMan"));

                // A down, up, down sequence at one point zooms the camera to size 1 while the
                // button is held.
                run.Send("mouse down 100 100");
                run.Send("mouse up 100 100");
                run.Send("mouse down 100 100");
                var zoomed = run.Tree("System/Main Camera");
                Assert.Contains("camera size=1 at", zoomed);
                // Dragging 150 pixels to the right moves the camera to the left, to an x starting
                // at -0.3.
                run.Send("mouse move 250 100");
                run.Send("wait 0.1");
                run.Send("mouse up 250 100");
                Assert.Matches("camera size=1 at \\(-0\\.3", run.Tree("System/Main Camera"));

                // The store grid is ready once tile 617830 and a not-installed status have
                // appeared.
                run.Send("click Canvas/Header/Tabs/StoreTab");
                run.Until("617830 button");
                run.Until("Status text=\"未インストール\"");
                const string Tile = "Canvas/Store/Content/Grid/546560";
                // Hovering and pressing each give tile 546560 its own tint, and leaving the tile
                // drops the tint and hides the status background.
                run.Send("pointer enter " + Tile);
                Assert.Contains("546560 button color=E6F2FFFF", run.Tree(Tile));
                Assert.Contains("Status text=\"未インストール\" material=Default color=000000FF", run.Tree(Tile));
                run.Send("pointer down " + Tile);
                Assert.Contains("546560 button color=CCE6FFFF", run.Tree(Tile));
                run.Send("pointer exit " + Tile);
                Assert.Contains("546560 button\n", Text(run.Tree(Tile)));
                Assert.Contains("StatusBg image(off)", run.Tree(Tile));
            }
        }
    }
}
