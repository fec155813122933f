/*
 * Runs the whole program through LauncherRun and checks the Home tab end to end. Each test writes
 * the headset's state file, changes keys in it while the program runs, and reads back the window
 * tree, the log and the keys the program wrote. Console commands such as set, click, wait and
 * until drive the frames. Starting or disposing a SteamVR process switches the controller parts of
 * the tab on or off.
 */
using Xunit;

namespace Launcher.Tests
{
    /// <summary>The Home tab's jobs, run from the program's start with the headset's state file as input.</summary>
    [Collection("launcher")]
    public class HomeTests
    {
        const string Main = "Canvas/Home/Main";
        const string Ctrls = "Canvas/Home/Main/Controllers";

        /// <summary>Starts with the headset connected and waits until the Home tab shows it (volume 0.4).</summary>
        static LauncherRun Connected(string extra = "")
        {
            // Volume 0.4 reaches the slider only once the tab has read the device, so waiting for
            // it marks the test's starting point.
            var run = new LauncherRun("status=1\nrun_status=1\nvolume=0.4\nluminance=3\n" + extra);
            run.Until("Slider slider=0.4");
            run.Send("wait 0.5");
            return run;
        }

        [Fact]
        public void HeadsetConnectionShowsOrDimsTheHeadsetGroup()
        {
            // tracking=1 and upgrade=1 make the tracking text and the headset update banner appear
            // while connected.
            using (var run = Connected("tracking=1\nupgrade=1\n"))
            {
                var home = run.Tree(Main);
                Assert.Contains("Hmd alpha=1", home);
                Assert.Contains("TrackingText", home);
                Assert.Contains("HmdUpdateBanner", home);
                Assert.DoesNotContain("ConnectText", home);

                // With status 0 the headset group is dimmed to alpha 0.38 without input,
                // ConnectText appears, and tracking, banners and the controller explanation are
                // removed.
                run.SetState("status", "0");
                run.Send("wait 0.5");
                home = run.Tree(Main);
                Assert.Contains("Hmd alpha=0.38 noinput", home);
                Assert.Contains("ConnectText text=", home);
                Assert.DoesNotContain("TrackingText", home);
                Assert.DoesNotContain("Banner", home);
                Assert.DoesNotContain("Explanation", home);

                // Plugged in again, with the same tracking level as before.
                run.SetState("status", "1");
                run.Send("wait 0.5");
                Assert.Contains("TrackingText", run.Tree(Main));
            }
        }

        [Fact]
        public void VolumeFollowsTheDeviceIsWrittenBackAndPreviewed()
        {
            using (var run = Connected("audio_preview=1\n"))
            {
                // Device to window: a new volume in the file moves the slider.
                run.SetState("volume", "0.6");
                run.Until("Slider slider=0.6");
                // Window to device: set writes 0.7 at once, before the pointer is released.
                run.Send("set Canvas/Home/Main/Hmd/Sound/Slider 0.7");
                Assert.Equal("0.7", run.State("volume"));
                // Releasing the pointer plays a sound picked by the value: rising from 0.6 gives
                // volup, 1 gives volmax, and 0 gives voldown plus the mute icon.
                run.Send("pointer up Canvas/Home/Main/Hmd/Sound/Slider");
                run.Logged("PlayOneShot volup");
                run.Send("set Canvas/Home/Main/Hmd/Sound/Slider 1");
                run.Send("pointer up Canvas/Home/Main/Hmd/Sound/Slider");
                run.Logged("PlayOneShot volmax");
                run.Send("set Canvas/Home/Main/Hmd/Sound/Slider 0");
                run.Send("pointer up Canvas/Home/Main/Hmd/Sound/Slider");
                run.Logged("PlayOneShot voldown");
                Assert.Contains("Icon sprite=mute", run.Tree(Main + "/Hmd/Sound"));
            }
        }

        [Fact]
        public void BrightnessIsWrittenClampedAndLockedWhileHot()
        {
            using (var run = Connected())
            {
                // 4 is written as is; 0 is raised to 1 in the file, and after 0.2 s the slider
                // shows 1 as well.
                run.Send("set Canvas/Home/Main/Hmd/Light/Slider 4");
                Assert.Equal("4", run.State("luminance"));
                run.Send("set Canvas/Home/Main/Hmd/Light/Slider 0");
                Assert.Equal("1", run.State("luminance"));
                run.Send("wait 0.2");
                Assert.Contains("Slider slider=1", run.Tree(Main + "/Hmd/Light"));

                // With temp=1 the brightness group is dimmed, takes no input and its slider shows
                // 0, so a set is answered with an error.
                run.SetState("temp", "1");
                run.Send("wait 0.5");
                Assert.Contains("Light alpha=0.38 noinput\n  Slider slider=0", run.Tree(Main + "/Hmd/Light").Replace("\r", ""));
                Assert.StartsWith("error", run.Send("set Canvas/Home/Main/Hmd/Light/Slider 2"));
                // luminance changes while the group is locked; once temp is 0 the slider shows the
                // file's 4, not the 1 it held before.
                run.SetState("luminance", "4");
                run.SetState("temp", "0");
                run.Send("wait 0.5");
                Assert.Contains("Light alpha=1\n  Slider slider=4", run.Tree(Main + "/Hmd/Light").Replace("\r", ""));
            }
        }

        [Fact]
        public void AudioPreviewToggleShowsAndSetsTheDevice()
        {
            using (var run = Connected("audio_preview=1\n"))
            {
                // The toggle starts on from audio_preview=1, and a click writes 0 to the device.
                Assert.Contains("AudioPreview toggle=on", run.Tree(Main));
                run.Send("click Canvas/Home/Main/Hmd/AudioPreview");
                Assert.Equal("0", run.State("audio_preview"));
            }
        }

        [Fact]
        public void UpdateBannersShowAndOpenTheDeviceInfoTab()
        {
            // upgrade=3 sets bits 0x01 and 0x02: the headset banner shows at once, but the
            // controller banner only appears once SteamVR runs.
            using (var run = Connected("upgrade=3\nl_pair=1\nr_pair=1\n"))
            {
                Assert.Contains("HmdUpdateBanner", run.Tree(Main));
                Assert.DoesNotContain("CtrlUpdateBanner", run.Tree(Main));
                using (new SteamVR())
                {
                    run.Until("CtrlUpdateBanner");
                    // temp=4 hides every banner; clearing it brings the headset banner back.
                    run.SetState("temp", "4");
                    run.Send("wait 0.5");
                    Assert.DoesNotContain("Banner", run.Tree(Main));
                    run.SetState("temp", "0");
                    run.Until("HmdUpdateBanner");
                }
                // SteamVR has stopped here, and the headset banner still opens the device info
                // tab.
                run.Send("click Canvas/Home/Main/HmdUpdateBanner/Button");
                Assert.Contains("DeviceInfoTab toggle=on", run.Tree("Canvas/Header/Tabs"));
            }
        }

        [Fact]
        public void ControllersShowBatteryOrPairStateAndTheirButtons()
        {
            using (var run = Connected("l_pair=1\nr_pair=1\nl_connect=1\nl_battery=85\n"))
            {
                // Without SteamVR the explanation shows, and the connect button is dimmed and
                // locked.
                Assert.Contains("Explanation", run.Tree(Ctrls));
                Assert.Contains("ConnectCtrl alpha=0.38 locked", run.Tree(Ctrls));
                using (new SteamVR())
                {
                    // With SteamVR the left side shows its battery as 85% and the unconnected
                    // right side shows a State text. While paired, CancelCtrl replaces
                    // ConnectCtrl.
                    run.Until("Text text=\"85%\"");
                    var ctrls = run.Tree(Ctrls);
                    Assert.Contains("State text=\"未接続\"", ctrls);
                    Assert.Contains("CancelCtrl", ctrls);
                    Assert.DoesNotContain("ConnectCtrl", ctrls);
                    Assert.DoesNotContain("Explanation", ctrls);

                    // Unpairing both sides changes the State text and enables ConnectCtrl at alpha
                    // 1.
                    run.SetState("l_pair", "0");
                    run.SetState("r_pair", "0");
                    run.SetState("l_connect", "0");
                    run.Until("State text=\"未登録\"");
                    Assert.Contains("ConnectCtrl alpha=1\n", run.Tree(Ctrls).Replace("\r", ""));
                }
                // Stopping SteamVR brings back the explanation and the locked button.
                run.Until("Explanation");
                Assert.Contains("ConnectCtrl alpha=0.38 locked", run.Tree(Ctrls));
            }
        }

        /// <summary>
        /// Starts SteamVR first, because ConnectCtrl is enabled only while it runs, then opens the
        /// pairing view. The caller owns the returned process and disposes it to stop SteamVR.
        /// </summary>
        static SteamVR PairingReady(LauncherRun run)
        {
            var steamVR = new SteamVR();
            run.Until("ConnectCtrl alpha=1");
            run.Send("click Canvas/Home/Main/Controllers/ConnectCtrl/Button");
            return steamVR;
        }

        [Fact]
        public void PairingShowsProgressLocksTheTabsAndReturns()
        {
            using (var run = Connected())
            using (PairingReady(run))
            {
                var pairing = run.Tree("Canvas/Home/Pairing");
                // Split pieces minus one counts occurrences, so the 検索中... text must appear
                // exactly twice.
                Assert.Equal(2, pairing.Split(new[] { "検索中..." }, System.StringSplitOptions.None).Length - 1);
                // While pairing, the device info tab and the window's close button are disabled,
                // and Main is gone from the tab.
                Assert.Contains("DeviceInfoTab toggle=off(disabled)", run.Tree("Canvas/Header/Tabs"));
                run.Logged("[user32] close button disabled");
                Assert.DoesNotContain("Main", run.Tree("Canvas/Home"));

                // Pairing the left side alone shows 登録済み; once both sides are paired,
                // PairedDescription appears.
                run.SetState("l_pair", "1");
                run.Until("Text text=\"登録済み\"");
                run.SetState("r_pair", "1");
                run.Until("PairedDescription");

                // Return restores Main, writes tc_request 2 (the stop code), and re-enables the
                // tab and the close button.
                run.Send("click Canvas/Home/Pairing/Return");
                Assert.Contains("Main", run.Tree("Canvas/Home"));
                Assert.Equal("2", run.State("tc_request"));
                Assert.Contains("DeviceInfoTab toggle=off\n", run.Tree("Canvas/Header/Tabs").Replace("\r", ""));
                run.Logged("[user32] close button enabled");
            }
        }

        [Fact]
        public void PairingFailsOnARefusalATimeoutOrSteamVRStopping()
        {
            // tc_result=0 refuses the pairing, and the failure popup appears within 0.2 s.
            using (var run = Connected("tc_result=0\n"))
            using (var steamVR = PairingReady(run))
            {
                run.Send("wait 0.2");
                Assert.Contains("CtrlConnectFailure", run.Tree("Popups"));
                // Each popup in these tests gets 1.5 s before one of its buttons is clicked.
                run.Send("wait 1.5");
                run.Send("click Popups/CtrlConnectFailure/Close");
                Assert.Contains("Main", run.Tree("Canvas/Home"));

                // With tc_result=1 nothing refuses, so only the timeout ends the pairing: no popup
                // after 114 s, but a popup by 116 s.
                run.SetState("tc_result", "1");
                run.Send("click Canvas/Home/Main/Controllers/ConnectCtrl/Button");
                run.Send("wait 114");
                Assert.DoesNotContain("CtrlConnectFailure", run.Tree("Popups"));
                run.Send("wait 2");
                Assert.Contains("CtrlConnectFailure", run.Tree("Popups"));
                run.Send("wait 1.5");
                run.Send("click Popups/CtrlConnectFailure/Close");

                // A third attempt is ended by stopping SteamVR, which returns to Main and removes
                // the pairing view.
                run.Send("click Canvas/Home/Main/Controllers/ConnectCtrl/Button");
                Assert.Contains("Pairing", run.Tree("Canvas/Home"));
                steamVR.Dispose();
                // The tree indents children by two spaces, so this waits for Main holding Hmd.
                run.Until("  Main\n    Hmd");
                Assert.DoesNotContain("Pairing", run.Tree("Canvas/Home"));
            }
        }

        [Fact]
        public void CancellingThePairingForgetsTheControllersOnlyOnDelete()
        {
            using (var run = Connected("l_pair=1\nr_pair=1\nl_connect=1\nr_connect=1\n"))
            using (new SteamVR())
            {
                run.Until("CancelCtrl");
                run.Send("click Canvas/Home/Main/Controllers/CancelCtrl/Button");
                run.Send("wait 1.5");
                // Return only closes the popup; tc_request stays absent from the file.
                run.Send("click Popups/CtrlDisconnect/Return");
                Assert.DoesNotContain("CtrlDisconnect", run.Tree("Popups"));
                Assert.Null(run.State("tc_request"));

                run.Send("click Canvas/Home/Main/Controllers/CancelCtrl/Button");
                run.Send("wait 1.5");
                // Delete writes tc_request 3, the dispair code, and the controllers lose their
                // charge display and show ConnectCtrl again.
                run.Send("click Popups/CtrlDisconnect/Delete");
                Assert.Equal("3", run.State("tc_request"));
                var ctrls = run.Tree(Ctrls);
                Assert.DoesNotContain("Charge", ctrls);
                Assert.Contains("ConnectCtrl", ctrls);
            }
        }

        [Fact]
        public void BoundaryShowsTheDeviceValuesAndAppliesNewOnes()
        {
            using (var run = Connected("play_area=250\npolygons=4\n"))
            {
                var boundary = run.Tree(Main + "/Boundary");
                // play_area 250 fills the slider and the cm text, and 4 polygons shows as dropdown
                // entry 1.
                Assert.Contains("PlayAreaSlider slider=250", boundary);
                Assert.Contains("PlayAreaValue text=\"250 cm\"", boundary);
                Assert.Contains("Shape dropdown=1", boundary);

                // After status drops to 0 and returns, 900 shows on the slider as 400 and 7
                // polygons as entry 0. The file keeps 900.
                run.SetState("play_area", "900");
                run.SetState("polygons", "7");
                run.SetState("status", "0");
                run.Send("wait 0.5");
                run.SetState("status", "1");
                run.Send("wait 0.5");
                boundary = run.Tree(Main + "/Boundary");
                Assert.Contains("PlayAreaSlider slider=400", boundary);
                Assert.Contains("Shape dropdown=0", boundary);
                Assert.Equal("900", run.State("play_area"));

                // Apply writes the chosen shape, entry 1 as 4 polygons and entry 0 as 100, along
                // with the slider's play area.
                run.Send("set Canvas/Home/Main/Boundary/Shape 1");
                run.Send("click Canvas/Home/Main/Boundary/Apply");
                Assert.Equal("4", run.State("polygons"));
                run.Send("set Canvas/Home/Main/Boundary/PlayAreaSlider 300");
                run.Send("set Canvas/Home/Main/Boundary/Shape 0");
                run.Send("click Canvas/Home/Main/Boundary/Apply");
                Assert.Equal("300", run.State("play_area"));
                Assert.Equal("100", run.State("polygons"));
            }
        }
    }
}
