/*
 * Checks SHARPManager's device rules directly, without starting the program. Each test writes the
 * state file through Device, then reads the manager's answers or the keys it wrote back. The
 * manager object and the state path persist across tests, so each Device call replaces the whole
 * file.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>The rules under the Home tab, called through the headset stand-in in this process.</summary>
    [Collection("database")]
    public class HomeRuleTests
    {
        /// <summary>
        /// Set on the first Device call and reused afterwards; two tests read it to see what the
        /// manager wrote.
        /// </summary>
        static string state;

        /// <summary>The SHARPManager of this process, its device open on the given state.</summary>
        static SHARPManager Device(string text)
        {
            state = state ?? Path.Combine(TestSupport.NewFolder(), "hmd.state");
            // Every file begins with status=1, so the given keys are read with the headset
            // connected; keys from earlier tests are not kept.
            File.WriteAllText(state, "status=1\n" + text);
            Environment.SetEnvironmentVariable("SHARPHMD_STATE", state);
            if (SHARPManager.Instance == null) new GameObject("SHARPManager").AddComponent<SHARPManager>();
            // Called on every use, not only after creation, because the instance outlives each
            // test and the assertions expect answers for the file just written.
            SHARPManager.Instance.ServiceStatus(0);
            return SHARPManager.Instance;
        }

        /// <summary>
        /// temp=5 holds bits 1 and 4, so both limits are on; -1 turns on neither, so a negative
        /// value is not treated as all bits set.
        /// </summary>
        [Theory]
        [InlineData("temp=1\n", true, false)]
        [InlineData("temp=4\n", false, true)]
        [InlineData("temp=5\n", true, true)]
        [InlineData("temp=-1\n", false, false)]
        public void TemperatureBits(string text, bool luminance, bool firmware)
        {
            var d = Device(text);
            Assert.Equal(luminance, d.IsLuminamceLimitation());
            Assert.Equal(firmware, d.IsFirmwareUpdateLimitation());
        }

        /// <summary>
        /// Each case sets one bit: 0x01 is the headset upgrade, 0x02, 0x04 and 0x08 each give the
        /// controller upgrade, and 0x10 is the reset notice.
        /// </summary>
        [Theory]
        [InlineData(0x01, true, false, false)]
        [InlineData(0x02, false, true, false)]
        [InlineData(0x04, false, true, false)]
        [InlineData(0x08, false, true, false)]
        [InlineData(0x10, false, false, true)]
        public void UpgradeAndResetBits(int bits, bool hmd, bool ctrl, bool reset)
        {
            var d = Device($"upgrade={bits}\n");
            Assert.Equal(hmd, d.UpgradeNotificationHMD());
            Assert.Equal(ctrl, d.UpgradeNotificationTCCtrl());
            Assert.Equal(reset, d.ResetNotificationHMD());
        }

        /// <summary>
        /// Modes 1 to 3 report an update and name its type through the out value; 4 reports none,
        /// with UpdateType.None.
        /// </summary>
        [Theory]
        [InlineData(1, true, UpdateType.HMD)]
        [InlineData(2, true, UpdateType.Ctrl)]
        [InlineData(3, true, UpdateType.Reset)]
        [InlineData(4, false, UpdateType.None)]
        public void RunModes(int mode, bool updating, UpdateType type)
        {
            Assert.Equal(updating, Device($"run_mode={mode}\n").IsHmdRunModeAnyUpdate(out var t));
            Assert.Equal(type, t);
        }

        [Fact]
        public void RunStatusOneOrThreeAllowsTheVRRuntime()
        {
            Assert.True(Device("run_status=1\n").IsHmdRunStatusOpenVR());
            Assert.True(Device("run_status=3\n").IsHmdRunStatusOpenVR());
            Assert.False(Device("run_status=2\n").IsHmdRunStatusOpenVR());
        }

        [Fact]
        public void ControllerCommandsMapToRequestsAndStates()
        {
            // Command names differ from the state keys, so is_pair_left_battery reads l_battery
            // and is_connect_right reads r_connect.
            var d = Device("l_pair=1\nr_pair=0\nl_connect=1\nr_connect=1\nl_battery=40\nr_battery=70\nl_charging=1\nctrl_update=1\npress_x=1\npress_a=0\n");
            Assert.Equal(1, d.TCCtrlGetStatus("is_pair_left"));
            Assert.Equal(0, d.TCCtrlGetStatus("is_pair_right"));
            Assert.Equal(1, d.TCCtrlGetStatus("is_connect_right"));
            Assert.Equal(40, d.TCCtrlGetStatus("is_pair_left_battery"));
            Assert.Equal(70, d.TCCtrlGetStatus("is_pair_right_battery"));
            Assert.Equal(1, d.TCCtrlGetStatus("is_pair_left_charging"));
            Assert.Equal(1, d.TCCtrlGetStatus("if_update_right"));
            Assert.Equal(1, d.TCCtrlGetStatus("is_press_x"));
            Assert.Equal(-1, d.TCCtrlGetStatus("unknown"));
            // Set commands return 1 and write tc_request: pairing 1, stop 2, dispair 3; dispair
            // also clears l_pair.
            Assert.Equal(1, d.TCCtrlSetStatus("pairing"));
            Assert.Equal("1", TestSupport.GetKey(state, "tc_request"));
            d.TCCtrlSetStatus("stop");
            Assert.Equal("2", TestSupport.GetKey(state, "tc_request"));
            d.TCCtrlSetStatus("dispair");
            Assert.Equal("3", TestSupport.GetKey(state, "tc_request"));
            Assert.Equal("0", TestSupport.GetKey(state, "l_pair"));
            // An unknown set command returns 0 and leaves tc_request at its last value, 3; an
            // unknown get answered -1.
            Assert.Equal(0, d.TCCtrlSetStatus("unknown"));
            Assert.Equal("3", TestSupport.GetKey(state, "tc_request"));
        }

        [Fact]
        public void SliderValuesAreClampedBeforeTheDevice()
        {
            Device("");
            var model = new GameObject("model").AddComponent<HomeSliderModel>();
            // 1.3 is written as 1. Brightness 0 becomes 1 and 9 becomes 5, and LightSliderCount
            // holds the clamped 5 too.
            model.SetSoundSliderCount(1.3f);
            Assert.Equal("1", TestSupport.GetKey(state, "volume"));
            model.SetLightSliderCount(0);
            Assert.Equal("1", TestSupport.GetKey(state, "luminance"));
            model.SetLightSliderCount(9);
            Assert.Equal("5", TestSupport.GetKey(state, "luminance"));
            Assert.Equal(5, model.LightSliderCount.Value);
        }
    }
}
