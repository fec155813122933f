using System;
using UnityEngine;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>The Device info tab's jobs, run from the program's start with the headset's state file as input.</summary>
    [Collection("launcher")]
    public class DeviceInfoTests
    {
        const string Tab = "Canvas/DeviceInfo";
        /// <summary>
        /// Expected display: MCU 0x1A shows as "1A", and the two codec values as 8 hex digits
        /// joined by "+" ("0000001A+0000002B"). USBMUX 7 shows as "0007" and RF 1.2.3 as "V1.2.3".
        /// </summary>
        const string Versions = "ver_mcu=0x1A\nver_codecf=0x1A\nver_codecr=0x2B\nver_usbmux=7\nver_rf=1.2.3\n";

        /// <summary>Starts connected, waits for the headset, and opens the Device info tab.</summary>
        static LauncherRun OnTab(string extra, int status = 1)
        {
            // The volume line lets the slider show the state was read. A different status is set
            // only after that, so the launcher always starts connected.
            var run = new LauncherRun($"status=1\nrun_status=1\nvolume=0.4\n{extra}");
            run.Until("Slider slider=0.4");
            if (status != 1) run.SetState("status", status.ToString());
            run.Send("click Canvas/Header/Tabs/DeviceInfoTab");
            run.Send("wait 1.5");
            return run;
        }

        /// <summary>
        /// Stripping CR keeps the "\n" in the expected texts valid on any line ending.
        /// </summary>
        static string Text(string tree) => tree.Replace("\r", "");

        [Fact]
        public void VersionDialogsShowTheDeviceVersionsOnlyWhileConnected()
        {
            using (var run = OnTab(Versions))
            {
                run.Send("pointer up Canvas/DeviceInfo/Main/HmdCheckText");
                var hmd = run.Tree("Popups/HmdVersion");
                Assert.Contains("MCU text=\"1A\"", hmd);
                Assert.Contains("CODEC text=\"0000001A+0000002B\"", hmd);
                Assert.Contains("USBMUX text=\"0007\"", hmd);
                run.Send("click Popups/HmdVersion/Close");
                run.Send("pointer up Canvas/DeviceInfo/Main/CtrlCheckText");
                Assert.Contains("RF text=\"V1.2.3\"", run.Tree("Popups/CtrlVersion"));
                run.Send("click Popups/CtrlVersion/Close");

                // Once disconnected, neither version popup opens.
                run.SetState("status", "0");
                run.Send("wait 0.5");
                run.Send("pointer up Canvas/DeviceInfo/Main/HmdCheckText");
                Assert.DoesNotContain("Version", run.Tree("Popups"));
            }
        }

        [Fact]
        public void UpdateAndResetButtonsFollowTheDevice()
        {
            // Headset update is offered at once. Controller update stays locked until SteamVR
            // runs, and heat (temp=4) locks the headset update again.
            using (var run = OnTab("upgrade=3\n"))
            {
                var main = Text(run.Tree(Tab + "/Main"));
                Assert.Contains("HmdUpdate button alpha=1\n    Text text=\"<size=20>本体アップデート</size>\\nアップデートが利用できます\"", main);
                Assert.Contains("CtrlUpdate button alpha=0.38 locked noinput", main);
                using (new SteamVR())
                {
                    run.Until("CtrlUpdate button alpha=1");
                }
                run.SetState("temp", "4");
                run.Send("wait 0.5");
                Assert.Contains("HmdUpdate button alpha=1 locked noinput\n    Text text=\"<size=20>本体アップデート</size>\\n安全のため", Text(run.Tree(Tab + "/Main")));
                run.SetState("upgrade", "16");
                run.Send("wait 0.5");
                main = Text(run.Tree(Tab + "/Main"));
                Assert.Contains("HmdUpdate button alpha=0.38 locked noinput\n    Text text=\"<size=20>本体アップデート</size>\\nアップデートはありません\"", main);
                // With no update on offer, reset stays locked while connected and unlocks once
                // disconnected.
                Assert.Contains("Reset button alpha=0.38", main);
                run.SetState("status", "0");
                run.Send("wait 0.5");
                Assert.Contains("Reset button alpha=1\n", Text(run.Tree(Tab + "/Main")));
            }
        }

        [Fact]
        public void HeadsetUpdateRunsToTheFinishPanelAndUnlocks()
        {
            using (var run = OnTab("upgrade=1\nupgrade_step=10\n"))
            {
                run.Send("click Canvas/DeviceInfo/Main/HmdUpdate");
                // OK refuses clicks at first and accepts them after about two seconds.
                Assert.StartsWith("error", run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK"));
                run.Send("wait 2.1");
                run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK");
                // A headset update writes upgrade_mode 0. While it runs the home tab and window
                // close button are disabled and InputEventProvider is removed.
                Assert.Equal("0", run.State("upgrade_mode"));
                Assert.Contains("HomeTab toggle=off(disabled)", run.Tree("Canvas/Header/Tabs"));
                run.Logged("[user32] close button disabled");
                run.Send("wait 0.5");
                Assert.Contains("HmdUpdateNow", run.Tree(Tab));
                Assert.DoesNotContain("InputEventProvider", run.Tree("System"));

                run.SetState("upgrade_step", "0");
                // A reported 99 shows as 95 on the slider.
                run.SetState("upgrade_progress", "99");
                run.Send("wait 0.5");
                Assert.Contains("Slider slider=95", run.Tree(Tab));
                // reconnect=1 shows the plug banner with its prompt.
                run.SetState("reconnect", "1");
                run.Send("wait 0.5");
                var now = run.Tree(Tab);
                Assert.Contains("HmdPlugBanner", now);
                Assert.Contains("CenterText text=\"操作を行ってください", now);
                run.SetState("reconnect", "0");
                run.SetState("upgrade_step", "10");
                run.Until("ConnectPullOutText text=\"アップデートが完了しました");
                run.SetState("status", "0");
                run.Until("HmdUpdateFinish");
                run.Send("click Canvas/DeviceInfo/HmdUpdateFinish/Return");
                // After the finish panel, the main view, the home tab, the input provider and the
                // close button all come back.
                Assert.Contains("  Main\n", Text(run.Tree(Tab)));
                Assert.Contains("HomeTab toggle=off\n", Text(run.Tree("Canvas/Header/Tabs")));
                Assert.Contains("InputEventProvider", run.Tree("System"));
                run.Logged("[user32] close button enabled");
            }
        }

        [Fact]
        public void HeadsetUpdateFailsOnANegativeProgressATimeoutOrHeat()
        {
            using (var run = OnTab("upgrade=1\nupgrade_step=0\n"))
            {
                run.Send("click Canvas/DeviceInfo/Main/HmdUpdate");
                run.Send("wait 2.1");
                run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK");
                // A negative progress shows the failure after more than 0.5 s and by 1.5 s.
                run.SetState("upgrade_progress", "-1");
                run.Send("wait 0.5");
                Assert.DoesNotContain("HmdUpdateFailure", run.Tree(Tab));
                run.Send("wait 1");
                Assert.Contains("Message text=\"再度接続し、アップデートを行ってください\"", run.Tree(Tab + "/HmdUpdateFailure"));
                run.Send("click Canvas/DeviceInfo/HmdUpdateFailure/Return");

                run.Send("click Canvas/DeviceInfo/Main/HmdUpdate");
                run.Send("wait 2.1");
                run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK");
                // The failure must not show at 119 s after OK but must by 121.5 s.
                run.Send("wait 119");
                Assert.DoesNotContain("HmdUpdateFailure", run.Tree(Tab));
                run.Send("wait 2.5");
                Assert.Contains("HmdUpdateFailure", run.Tree(Tab));
                run.Send("click Canvas/DeviceInfo/HmdUpdateFailure/Return");

                // Cleared so the last check shows a heat failure writes no upgrade_mode.
                run.SetState("upgrade_mode", null);
                run.Send("click Canvas/DeviceInfo/Main/HmdUpdate");
                run.SetState("temp", "4");
                run.Send("wait 2.1");
                run.Send("click Canvas/DeviceInfo/HmdUpdateConfirm/OK");
                Assert.Contains("Message text=\"端末温度が正常に戻ってからアップデートを行ってください\"", run.Tree(Tab + "/HmdUpdateFailure"));
                Assert.Null(run.State("upgrade_mode"));
            }
        }

        [Fact]
        public void ControllerUpdateWaitsForTheControllersThenPromptsEachSide()
        {
            using (var run = OnTab("upgrade=2\nl_pair=1\nr_pair=1\nl_battery=50\nr_battery=40\nupgrade_step=0\n"))
            using (new SteamVR())
            {
                run.Until("CtrlUpdate button alpha=1");
                run.Send("click Canvas/DeviceInfo/Main/CtrlUpdate");
                run.Send("wait 0.5");
                // OK stays locked until both controllers have been pressed.
                Assert.Contains("Text text=\"コントローラを操作してください\"\n    OK button alpha=0.38 locked", Text(run.Tree(Tab)));
                run.SetState("press_x", "1");
                run.SetState("press_a", "1");
                run.Send("wait 0.3");
                run.SetState("press_x", "0");
                run.SetState("press_a", "0");
                run.Send("wait 0.3");
                Assert.Contains("Text text=\"コントローラをアップデートしますか？\"\n    OK button alpha=1\n", Text(run.Tree(Tab)));
                // After 45 s idle OK locks again and needs a fresh press.
                run.Send("wait 45");
                Assert.Contains("OK button alpha=0.38 locked", run.Tree(Tab));
                run.SetState("press_x", "1");
                run.SetState("press_a", "1");
                run.Send("wait 0.3");
                run.Send("click Canvas/DeviceInfo/CtrlUpdateConfirm/OK");
                Assert.Equal("1", run.State("upgrade_mode"));

                // Progress 30 prompts the left controller and 60 the right; a controller update
                // writes upgrade_mode 1.
                run.SetState("upgrade_progress", "30");
                run.Send("wait 0.5");
                Assert.Contains("CtrlPressBanner\n    Left", Text(run.Tree(Tab)));
                run.SetState("upgrade_progress", "60");
                run.Send("wait 0.5");
                Assert.Contains("CtrlPressBanner\n    Right", Text(run.Tree(Tab)));
                run.SetState("upgrade_step", "10");
                run.Until("CtrlUpdateFinish");
            }
        }

        [Fact]
        public void ControllerUpdateStopsOnALowBatteryAndIsReadyWithoutControllers()
        {
            // r_battery=20 is enough to stop the update on the battery panel. With neither
            // controller paired, OK is ready at once.
            using (var run = OnTab("upgrade=2\nl_pair=1\nr_pair=1\nl_battery=50\nr_battery=20\npress_x=1\npress_a=1\n"))
            using (new SteamVR())
            {
                run.Until("CtrlUpdate button alpha=1");
                run.Send("click Canvas/DeviceInfo/Main/CtrlUpdate");
                run.Send("wait 0.5");
                Assert.Contains("NoBattery", run.Tree(Tab));
                run.Send("click Canvas/DeviceInfo/NoBattery/Return");
                run.SetState("l_pair", "0");
                run.SetState("r_pair", "0");
                run.Send("click Canvas/DeviceInfo/Main/CtrlUpdate");
                run.Send("wait 0.2");
                Assert.Contains("OK button alpha=1\n", Text(run.Tree(Tab)));
            }
        }

        [Fact]
        public void ResetWaitsForTheCableInAndOutThenFinishes()
        {
            // Starts disconnected. Reset writes upgrade_mode 2, needs the cable plugged in, then
            // pulled out to finish.
            using (var run = OnTab("upgrade=16\nupgrade_step=50\n", status: 0))
            {
                run.Send("click Canvas/DeviceInfo/Main/Reset");
                run.Send("click Canvas/DeviceInfo/ResetConfirm/OK");
                Assert.Equal("2", run.State("upgrade_mode"));
                Assert.Contains("ResetNow", run.Tree(Tab));
                run.Send("wait 2");
                run.SetState("status", "1");
                run.Until("ConnectPullOutText text=\"リセットが完了しました。ケーブルを抜いてください\"");
                run.SetState("status", "0");
                run.Until("ResetFinish");
            }
        }

        [Fact]
        public void AnUpdateUnderWayAtStartOpensItsProgress()
        {
            foreach (var (mode, panel) in new[] { (1, "HmdUpdateNow"), (2, "CtrlUpdateNow"), (3, "ResetNow") })
            {
                // run_mode is one higher than the upgrade_mode each update writes: 1 headset, 2
                // controller, 3 reset.
                using (var run = new LauncherRun($"status=1\nrun_status=1\nrun_mode={mode}\nupgrading=1\nupgrade_progress=10\nupgrade_step=0\n"))
                {
                    run.Until(panel);
                    Assert.Contains("DeviceInfoTab toggle=on", run.Tree("Canvas/Header/Tabs"));
                    Assert.Contains("HomeTab toggle=off(disabled)", run.Tree("Canvas/Header/Tabs"));
                }
            }
        }

        [Fact]
        public void HelpOpensTheHelpPage()
        {
            using (var run = OnTab(""))
            {
                run.Send("pointer up Canvas/DeviceInfo/Main/Help");
                run.Logged("Application.OpenURL https://faq.vendor.example/faq/query?cname=UH-VH1C");
            }
        }

        [Fact]
        public void UpdateStartTakesOnlyTheKnownTypes()
        {
            var go = new GameObject("presenter");
            // Inactive, so Unity does not run Awake before UpdateStart is called.
            go.SetActive(false);
            var presenter = go.AddComponent<DeviceInfoPresenter>();
            // Only -1 to 2 are taken; 3 and -2 throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => presenter.UpdateStart(3));
            Assert.Throws<ArgumentOutOfRangeException>(() => presenter.UpdateStart(-2));
            presenter.UpdateStart(-1);
        }
    }
}
