/*
 * Unit tests that call the launcher's rules directly instead of through a running program: version
 * parsing, the saved update-check file, grid cell sizing, the logged-out Steam view, the dialog,
 * the slider helper, log output reaching the Steam library, and the headset calls. Unity objects
 * are built by hand, and private methods and fields are reached by reflection. Native standard
 * error is captured at the file-descriptor level. The class is in the "database" xUnit collection,
 * so it runs one at a time with the other tests of that collection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>The rules under the window, the update check and the small views, called directly.</summary>
    [Collection("database")]
    public class ShellRuleTests
    {
        [Fact]
        public void LinkVersionsParseOrGiveTheErrorVersion()
        {
            // Plain dotted versions parse to the matching Version.
            Assert.True(VersionUtil.TryParseLinkVersion("1.2.3", out var v));
            Assert.Equal(new Version(1, 2, 3), v);
            // Surrounding spaces and a leading v are accepted, and the result only has to sort
            // above 1.0.0.
            Assert.True(VersionUtil.TryParseLinkVersion(" v2.0 ", out v));
            Assert.True(new Version(1, 0, 0).CompareTo(v) < 0);
            // Build metadata after a plus makes parsing fail, and the out value is then
            // ERROR_VERSION rather than null.
            Assert.False(VersionUtil.TryParseLinkVersion("1.0.0+abc", out v));
            Assert.Equal(VersionUtil.ERROR_VERSION, v);
            // Empty input fails as well.
            Assert.False(VersionUtil.TryParseLinkVersion("", out v));
        }

        [Fact]
        public void SavedVersionDataLoadsOnlyWhenWhole()
        {
            // The object is made inactive before the component is added, so Unity does not wake
            // the checker and only the private loader called below touches the file.
            var go = new GameObject("checker");
            go.SetActive(false);
            var checker = go.AddComponent<ApplicationUpdateChecker>();
            // TryLoadVerData is private, so it is invoked by reflection; its two out values come
            // back through the argument array, and the second one is the version.
            var load = typeof(ApplicationUpdateChecker).GetMethod("TryLoadVerData", BindingFlags.Instance | BindingFlags.NonPublic);
            var file = Path.Combine(XrostellaLink.Path.SettingPath(), "xlink_ver.dat");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Each call first rewrites the saved file, or deletes it when the text is null, and
            // then runs the loader on it; a whole file is a date line followed by a version line.
            bool Load(string text, out Version version)
            {
                if (text == null) File.Delete(file); else File.WriteAllText(file, text);
                var args = new object[] { null, null };
                bool ok = (bool)load.Invoke(checker, args);
                version = (Version)args[1];
                return ok;
            }
            // A missing file, a date with no version line, and a first line that is not a date all
            // fail.
            Assert.False(Load(null, out var v));
            Assert.False(Load(DateTime.Now.ToString(), out v));
            Assert.False(Load("not a date\n1.2.0", out v));
            // A readable date with an unreadable version also fails, and the version then comes
            // back as ERROR_VERSION.
            Assert.False(Load(DateTime.Now.ToString() + "\nnot a version", out v));
            Assert.Equal(VersionUtil.ERROR_VERSION, v);
            // Only a parseable date followed by a parseable version succeeds.
            Assert.True(Load(DateTime.Now.ToString() + "\n1.2.0", out v));
            Assert.Equal(new Version(1, 2, 0), v);
        }

        [Fact]
        public void GridCellsShrinkToFitOneMoreColumnButNotBelow220()
        {
            // Cells builds a grid with the given child count and side padding, 330x180 cells and
            // 10 spacing. It then runs the control's private Start and
            // OnRectTransformDimensionsChange in that order and reports the resulting cell size.
            string Cells(int children, int padding)
            {
                var grid = new GameObject("grid", typeof(RectTransform));
                // Inactive, so the control's callbacks run only when they are invoked below.
                grid.SetActive(false);
                ((RectTransform)grid.transform).stretchMargin = new Vector2(0, 0);
                var layout = grid.AddComponent<GridLayoutGroup>();
                layout.cellSize = new Vector2(330, 180);
                layout.spacing = new Vector2(10, 10);
                layout.padding = new RectOffset(padding, padding, 0, 0);
                var control = grid.AddComponent<CellItemControl>();
                for (int i = 0; i < children; i++) new GameObject("tile").transform.SetParent(grid.transform);
                foreach (var m in new[] { "Start", "OnRectTransformDimensionsChange" })
                    typeof(CellItemControl).GetMethod(m, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, null);
                return $"{layout.cellSize.x:0.#}x{layout.cellSize.y:0.#}";
            }
            // All three cases below use a 1024 wide screen.
            Screen.SetResolution(1024, 768, false);
            // Four tiles keep the configured 330x180 size.
            Assert.Equal("330x180", Cells(4, 0));
            // With five tiles, 248.5 matches (1024 - 3*10) / 4, which is four columns and three
            // gaps across the screen, and 135.5 keeps the 330:180 ratio (248.5 * 180 / 330 ≈
            // 135.5).
            Assert.Equal("248.5x135.5", Cells(5, 0));
            // Padding of 347 on each side would leave (1024 - 694 - 30) / 4 = 75, so the width
            // stops at 220 and the height follows the ratio to 120.
            Assert.Equal("220x120", Cells(5, 347));
        }

        [Fact]
        public void LoggedOutSteamPollsEverySecondAndHidesMyApps()
        {
            var root = new GameObject("steam");
            var user = new GameObject("UserPanel");
            new GameObject("UserInfor").transform.SetParent(user.transform);
            new GameObject("Login").transform.SetParent(user.transform);
            var myApps = new GameObject("MyApps");
            var tips = new GameObject("LoginTips");
            tips.SetActive(false);
            var steam = root.AddComponent<Steams.SteamManager>();
            // The panels and the starting 5 second interval are private fields set by reflection.
            // The user panel gets Login and UserInfor children because the test reads them back.
            foreach (var (f, v) in new (string, object)[] { ("m_UserPanel", user.transform), ("m_MyAppsPanel", myApps), ("m_LoginTipsPanel", tips), ("checkInterval", 5f) })
                typeof(Steams.SteamManager).GetField(f, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(steam, v);
            // Showing the logged-out state must drop the check interval to one second, hide My
            // Apps, show the login tips and swap UserInfor for Login.
            steam.OnUpLoadUserView(false);
            Assert.Equal(1f, typeof(Steams.SteamManager).GetField("checkInterval", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(steam));
            Assert.False(myApps.activeSelf);
            Assert.True(tips.activeSelf);
            Assert.True(user.transform.Find("Login").gameObject.activeSelf);
            Assert.False(user.transform.Find("UserInfor").gameObject.activeSelf);
        }

        [Fact]
        public void DialogShowsItsTextsAndCallsTheChosenHandler()
        {
            // The dialog tree is built with the names and nesting the test reads back: Panel holds
            // Comment, Title/Text and the Cancle and OK buttons.
            var panel = new GameObject("Dialog");
            var inner = new GameObject("Panel");
            inner.transform.SetParent(panel.transform);
            new GameObject("Comment").AddComponent<TextMeshProUGUI>().transform.SetParent(inner.transform);
            var title = new GameObject("Title");
            title.transform.SetParent(inner.transform);
            new GameObject("Text").AddComponent<TextMeshProUGUI>().transform.SetParent(title.transform);
            new GameObject("Cancle").AddComponent<Button>().transform.SetParent(inner.transform);
            new GameObject("OK").AddComponent<Button>().transform.SetParent(inner.transform);
            // The panel starts hidden so that showing it can be observed.
            panel.SetActive(false);
            var dialog = new GameObject("DialogManager").AddComponent<DialogManager>();
            typeof(DialogManager).GetField("m_DialogPanel", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(dialog, panel);

            string chosen = null;
            // The first string is the comment and the second is the title, as the asserts below
            // check.
            dialog.ShowMessage("restart?", "Restart", () => chosen = "ok", () => chosen = "cancel");
            Assert.True(panel.activeSelf);
            Assert.Equal("restart?", inner.transform.Find("Comment").GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Restart", inner.transform.Find("Title/Text").GetComponent<TextMeshProUGUI>().text);
            // Cancel runs its handler and hides the panel.
            inner.transform.Find("Cancle").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("cancel", chosen);
            Assert.False(panel.activeSelf);
            // A second message without handlers must not keep the earlier ones, so clicking OK
            // leaves chosen unchanged.
            dialog.ShowMessage("again");
            inner.transform.Find("OK").GetComponent<Button>().onClick.Invoke();
            Assert.Equal("cancel", chosen);
        }

        [Fact]
        public void SliderHelperGivesTheValueOnPointerUp()
        {
            var go = new GameObject("slider");
            var slider = go.AddComponent<Slider>();
            var helper = go.AddComponent<SliderHelper>();
            float got = -1;
            // The subscription is made through a static extension-method call; got stays -1 until
            // a value is emitted.
            UniRx.Observable.Subscribe(helper.OnChangeValue, v => got = v);
            // Moving the slider alone emits nothing.
            slider.value = 0.25f;
            Assert.Equal(-1, got);
            // Releasing the pointer emits the slider's current value.
            helper.OnPointerUp(new UnityEngine.EventSystems.PointerEventData());
            Assert.Equal(0.25f, got);
        }

        /// <summary>
        /// Raw libc calls, used to capture what native code writes to descriptor 2.
        /// </summary>
        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int from, int to);
        [DllImport("libc")] static extern int open(string path, int flags, int mode);
        [DllImport("libc")] static extern int close(int fd);

        /// <summary>What native code writes to standard error while the action runs.</summary>
        static string NativeStandardError(Action action)
        {
            // The capture file lives in a fresh folder, so output from earlier runs cannot be read
            // back.
            var file = Path.Combine(TestSupport.NewFolder(), "stderr");
            // fd is the capture file opened for writing, and saved is a copy of the current
            // standard error so it can be put back.
            int fd = open(file, 0x241, 420), saved = dup(2);
            // Redirecting descriptor 2 itself, rather than Console.Error, also catches writes made
            // by native libraries.
            dup2(fd, 2);
            // The finally restores the real standard error and closes both descriptors even if the
            // action throws, and this happens before the file is read.
            try { action(); }
            finally { dup2(saved, 2); close(fd); close(saved); }
            return File.ReadAllText(file);
        }

        [Fact]
        public void LogLinesReachTheSteamLibraryWhenQueuedWorkRuns()
        {
            // The Steam library's state is pointed at a path inside a fresh folder where no file
            // exists.
            Environment.SetEnvironmentVariable("STEAMAPI_STATE", Path.Combine(TestSupport.NewFolder(), "none"));
            var manager = LogPlugin.LogManager.Instance;
            // A line logged from a worker thread must appear with a millisecond timestamp, and the
            // error line must appear without one. Quit runs inside the capture so anything it
            // writes is caught too.
            var text = NativeStandardError(() =>
            {
                Task.Run(() => LogPlugin.LogManager.Log("from a worker")).Wait();
                LogPlugin.LogManager.LogError("an error");
                manager.Quit();
            });
            Assert.Matches(@"\[steamapi\] \d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} from a worker", text);
            Assert.Contains("[steamapi] an error\n", text);
            // A second Quit writes nothing.
            Assert.Equal("", NativeStandardError(manager.Quit));
        }

        [Fact]
        public void HeightImuAndCameraCallsReachTheHeadset()
        {
            var state = Path.Combine(TestSupport.NewFolder(), "hmd.state");
            // The headset state is a key=value file with a connected status, proximity,
            // accelerometer 1,2,3, gyro x 0.5 and the volume-up button.
            File.WriteAllText(state, "status=1\nimu_prox=1\nimu_accel=1,2,3\nimu_gyro=0.5,0,0\nbtn_volup=1\n");
            Environment.SetEnvironmentVariable("SHARPHMD_STATE", state);
            // The manager is a singleton that may already exist from an earlier test, so it is
            // created only when missing.
            if (SHARPManager.Instance == null) new GameObject("SHARPManager").AddComponent<SHARPManager>();
            var sharp = SHARPManager.Instance;
            sharp.ServiceStatus(0);
            // Setting the height must both read back and be written to the state file as
            // user_height.
            sharp.Height_SetValue(182);
            Assert.Equal(182, sharp.Height_GetValue());
            Assert.Equal("182", TestSupport.GetKey(state, "user_height"));

            // The IMU values come from the state file: accel z is its third number and gyro x its
            // first.
            var device = xrostellalink.XrostellalinkSDK.Instance.GetDevice();
            var imu = device.GetHMDData();
            Assert.Equal(1, imu.prox);
            Assert.Equal(3f, imu.accel.z);
            Assert.Equal(0.5f, imu.gyro.x);
            Assert.Equal(1, imu.ButtonVolUp);
            // After one image update with the three pointers set, the state file counts one camera
            // update.
            device.SetUpdateImagePtr(new IntPtr(1), new IntPtr(2), new IntPtr(3));
            device.UpdateImage();
            Assert.Equal("1", TestSupport.GetKey(state, "cam_updates"));
        }
    }
}
