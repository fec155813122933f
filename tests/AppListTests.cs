using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using Xunit;

namespace Launcher.Tests
{
    /// <summary>The app list jobs, run from the program's start with the web and Steam stand-ins.</summary>
    [Collection("launcher")]
    public class AppListTests
    {
        /// <summary>
        /// The headset state every test here starts from; status=1 is the connected state the
        /// device tests also start with.
        /// </summary>
        const string Hmd = "status=1\nrun_status=1\n";
        const string Store = "Canvas/Store/Content/Grid";
        const string MyApps = "Canvas/MyApps/Content/Grid";

        /// <summary>The tiles of a grid in their order: id, name, status.</summary>
        static List<string> Tiles(LauncherRun run, string grid)
        {
            var tree = run.Tree(grid);
            // Only lines indented two spaces match, so only direct children of the grid count.
            // Each tile must list Image, Title, StatusBg and Status in that order. A tile laid out
            // otherwise is dropped without an error and shows up as a shorter list. A tile with id
            // 450390 and title "The Lab" becomes "450390 The Lab <status>".
            return Regex.Matches(tree, @"\n  (\d+) button\s+Image[^\n]*\n\s+Title text=""([^""]*)""\n\s+StatusBg[^\n]*\n\s+Status text=""([^""]*)""")
                .Cast<Match>().Select(m => $"{m.Groups[1].Value} {m.Groups[2].Value} {m.Groups[3].Value}").ToList();
        }

        /// <summary>Runs frames until the grid's tiles are the expected ones, or fails with them.</summary>
        static void UntilTiles(LauncherRun run, string grid, params string[] expected)
        {
            // The 60 s deadline is wall-clock time, not frames. The tiles are read before each
            // "wait 0.2", so a grid that already matches costs no frames.
            var until = System.DateTime.UtcNow.AddSeconds(60);
            List<string> tiles;
            while (!(tiles = Tiles(run, grid)).SequenceEqual(expected) && System.DateTime.UtcNow < until) run.Send("wait 0.2");
            // On a timeout the message carries the tiles found, the whole grid tree and the
            // launcher log.
            Assert.True(tiles.SequenceEqual(expected), string.Join("|", tiles) + "\n" + run.Tree(grid) + "\n" + run.Log);
        }

        /// <summary>A Steam install with a second library: 450390 installed in the first, 620980 in the second.</summary>
        static string SteamInstall(string dir)
        {
            // The library list names both folders, so 620980 is found only if the launcher follows
            // the second entry. LastPlayed 300 for 620980 and 200 for 450390 set the "last played"
            // sort order.
            var steam = Path.Combine(dir, "steam");
            var lib2 = Path.Combine(dir, "lib2");
            Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
            Directory.CreateDirectory(Path.Combine(lib2, "steamapps"));
            File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
                $"\"libraryfolders\"\n{{\n\t\"0\"\n\t{{\n\t\t\"path\"\t\t\"{steam}\"\n\t}}\n\t\"1\"\n\t{{\n\t\t\"path\"\t\t\"{lib2}\"\n\t}}\n}}\n");
            File.WriteAllText(Path.Combine(steam, "steamapps", "appmanifest_450390.acf"), "\"AppState\"\n{\n\t\"installdir\"\t\t\"The Lab\"\n\t\"LastUpdated\"\t\t\"100\"\n\t\"LastPlayed\"\t\t\"200\"\n}\n");
            File.WriteAllText(Path.Combine(lib2, "steamapps", "appmanifest_620980.acf"), "\"AppState\"\n{\n\t\"installdir\"\t\t\"Beat Saber\"\n\t\"LastUpdated\"\t\t\"100\"\n\t\"LastPlayed\"\t\t\"300\"\n}\n");
            return steam;
        }

        [Fact]
        public void StoreListLoadsFromTheWebThenFromTheCacheWithinADay()
        {
            var dir = TestSupport.NewFolder();
            List<string> first;
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, web: web.Base, dir: dir))
            {
                run.Send("click Canvas/Header/Tabs/StoreTab");
                // The expected order is the web list's order, not a sort by name.
                UntilTiles(run, Store, "450390 The Lab 未インストール", "546560 Half-Life: Alyx 未インストール", "620980 Beat Saber 未インストール", "617830 SUPERHOT VR 未インストール");
                // Waits for a downloaded image, so ImageCache holds a file before the checks
                // below.
                run.Until("Image sprite=2x2", 30);
                first = Tiles(run, Store);
                Assert.Contains("Title text=\"最適に動作するSteamアプリ\"", run.Tree("Canvas/Store/Content/Category"));
                // Quitting with exit code 0 also lets go of the database before it is opened
                // directly below.
                Assert.Equal(0, run.Quit());
            }
            // ImageCache, Launcher.db and the app-list cache all live in this folder.
            var launcher = Path.Combine(dir, "data", "XrostellaLink", "Launcher");
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(launcher, "ImageCache")));
            using (var c = new SqliteConnection("URI=file:" + Path.Combine(launcher, "Launcher.db")))
            {
                c.Open();
                using (var cmd = new SqliteCommand("SELECT name, finalPrice, totalPositive FROM SteamApps WHERE appId = 620980", c))
                using (var r = cmd.ExecuteReader())
                {
                    Assert.True(r.Read());
                    Assert.Equal("Beat Saber", r.GetString(0));
                    // These figures must come through from the web stub into the SteamApps row,
                    // not only into the tiles.
                    Assert.Equal(3060, r.GetInt32(1));
                    Assert.Equal(940, r.GetInt32(2));
                }
            }

            // Within 24 h and with no web server, the cache and the database give the same tiles.
            using (var run = new LauncherRun(Hmd, dir: dir))
            {
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, first.ToArray());
            }
        }

        [Fact]
        public void AnAppWithoutDetailsShowsUnderItsListTitleAndNoListShowsTheLoadErrors()
        {
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, web: web.Base))
            {
                // A failed details request for one app must not drop it. It keeps the title from
                // the list and moves after the apps that have details.
                web.Status["store.steampowered.com/appdetails/546560.json"] = 500;
                // A null entry in the list is skipped.
                const string list = "vendor.example/support/xrostella/public/reccomendation/xrostellalink_wl.json";
                // The stub's own list file, with a null put in as the first game.
                web.Files[list] = File.ReadAllText(Path.Combine(LauncherRun.RepoRoot, "stubs", "web", "data", list)).Replace("\"games\": [", "\"games\": [ null,");
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, "450390 The Lab 未インストール", "620980 Beat Saber 未インストール", "617830 SUPERHOT VR 未インストール", "546560 HL Alyx 未インストール");
            }

            // An unreadable cache is deleted, and with no web the lists show their load errors.
            var dir = TestSupport.NewFolder();
            // The app-list cache is written as unreadable text before the launcher starts.
            var cache = Path.Combine(dir, "data", "XrostellaLink", "Launcher", "xrostellalink_wl.json");
            Directory.CreateDirectory(Path.GetDirectoryName(cache));
            File.WriteAllText(cache, "{not json");
            using (var run = new LauncherRun(Hmd, dir: dir))
            {
                run.Send("click Canvas/Header/Tabs/StoreTab");
                // With no web and no usable cache, the store tab shows its tips text and my apps
                // shows the load-failure tips.
                run.Until("Tips text=\"Xrostella 動作検証済みSteamアプリはこちらから確認いただけます\"");
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                run.Until("Tips text=\"アプリ情報を取得できませんでした");
                Assert.False(File.Exists(cache));
            }
        }

        [Fact]
        public void MyAppsListsTheInstalledAppsOfBothLibraries()
        {
            var dir = TestSupport.NewFolder();
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, web: web.Base, dir: dir, steamInstall: SteamInstall(dir)))
            {
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                // Only installed apps are listed: 450390 from the first library and 620980 from
                // the second.
                UntilTiles(run, MyApps, "450390 The Lab インストール済み", "620980 Beat Saber インストール済み");
                Assert.Contains("Title text=\"インストールアプリ\"", run.Tree("Canvas/MyApps/Content/Category"));
                run.Send("click Canvas/Header/Tabs/StoreTab");
                // Read without waiting: the list already loaded for my apps fills the store too,
                // with install states merged.
                var store = Tiles(run, Store);
                Assert.Contains("620980 Beat Saber インストール済み", store);
                Assert.Contains("546560 Half-Life: Alyx 未インストール", store);
            }
        }

        [Fact]
        public void EachSortOptionOrdersTheTiles()
        {
            var dir = TestSupport.NewFolder();
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, web: web.Base, dir: dir, steamInstall: SteamInstall(dir)))
            {
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, "450390 The Lab インストール済み", "546560 Half-Life: Alyx 未インストール", "620980 Beat Saber インストール済み", "617830 SUPERHOT VR 未インストール");
                string Order() => string.Join(",", Tiles(run, Store).Select(t => t.Split(' ')[0]));
                // Dropdown 0 is the list order.
                Assert.Equal("450390,546560,620980,617830", Order());
                // "set" changes the sort value, and the new order is read in the same step without
                // a wait.
                run.Send("set Canvas/Store/Content/Category/Dropdown 1");
                Assert.Equal("450390,617830,620980,546560", Order());
                // With LastPlayed 300 and 200, 620980 comes before 450390. The two never-played
                // apps follow by name, Half-Life before SUPERHOT.
                run.Send("set Canvas/Store/Content/Category/Dropdown 2");
                // Last played, newest first; the never played ones by name.
                Assert.Equal("620980,450390,546560,617830", Order());
            }
        }

        [Fact]
        public void SearchSuggestsFiltersAndClears()
        {
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, web: web.Base))
            {
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, "450390 The Lab 未インストール", "546560 Half-Life: Alyx 未インストール", "620980 Beat Saber 未インストール", "617830 SUPERHOT VR 未インストール");
                // "h" matches case-insensitively anywhere in the name: Half-Life, SUPERHOT and
                // "The" Lab, but not Beat Saber.
                run.Send("type Canvas/Header/Search h");
                // Suggestions appear after a delay; 0.6 s covers it.
                run.Send("wait 0.6");
                var suggestions = run.Tree("Canvas/Header/SearchResult");
                Assert.Contains("546560 button", suggestions);
                Assert.Contains("617830 button", suggestions);
                Assert.Contains("450390 button", suggestions);
                Assert.DoesNotContain("620980", suggestions);
                // Upper case "SABER" still finds Beat Saber. Return closes the suggestions and
                // filters the grid, and the category title shows the hit count.
                run.Send("type Canvas/Header/Search SABER");
                run.Send("key Return");
                run.Send("wait 0.6");
                Assert.DoesNotContain("SearchResult", run.Tree("Canvas/Header"));
                Assert.Equal(new[] { "620980 Beat Saber 未インストール" }, Tiles(run, Store));
                Assert.Contains("Title text=\"1件の検索結果\"", run.Tree("Canvas/Store/Content/Category"));

                // Clearing the box brings back all four tiles.
                run.Send("click Canvas/Header/Search/Clear");
                Assert.Equal(4, Tiles(run, Store).Count);

                run.Send("type Canvas/Header/Search alyx");
                run.Send("wait 0.6");
                // Picking a suggestion writes the full name into the box and filters to that one
                // app.
                run.Send("click Canvas/Header/SearchResult/List/546560");
                run.Send("wait 0.1");
                Assert.Contains("input=\"Half-Life: Alyx\"", run.Tree("Canvas/Header/Search"));
                Assert.Equal(new[] { "546560 Half-Life: Alyx 未インストール" }, Tiles(run, Store));

                // Emptying the box restores the whole list.
                run.Send("type Canvas/Header/Search");
                run.Send("wait 0.6");
                Assert.Equal(4, Tiles(run, Store).Count);

                // A search is dropped when the tab is left and opened again.
                run.Send("type Canvas/Header/Search super");
                run.Send("key Return");
                run.Send("wait 0.1");
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                run.Send("click Canvas/Header/Tabs/StoreTab");
                run.Send("wait 0.6");
                Assert.Equal(4, Tiles(run, Store).Count);

                run.Send("click Canvas/Store/Content/Category/Dropdown");
                run.Send("wait 0.1");
                Assert.Contains("Dropdown List size=160x200", run.Tree("Canvas/Store/Content/Category"));
            }
        }
    
        [Fact]
        public void TilesLaunchOrOpenTheStoreInPluginMode()
        {
            var dir = TestSupport.NewFolder();
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd + "volume=0.3\n", web: web.Base, dir: dir, steamInstall: SteamInstall(dir)))
            {
                run.Until("Slider slider=0.3");
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, "450390 The Lab インストール済み", "546560 Half-Life: Alyx 未インストール", "620980 Beat Saber インストール済み", "617830 SUPERHOT VR 未インストール");
                Assert.Contains("StatusBg image(off)", run.Tree(Store + "/450390"));
                // Hovering and leaving a tile must leave its status text on the Gradient material;
                // the trailing newline rules out more attributes.
                run.Send("pointer enter " + Store + "/450390");
                run.Send("pointer exit " + Store + "/450390");
                Assert.Contains("Status text=\"インストール済み\" material=Gradient\n", run.Tree(Store + "/450390"));
                // A tile that isn't installed opens its Steam store page directly, with no popup.
                run.Send("click " + Store + "/546560");
                run.Send("wait 0.2");
                run.Logged("[shell32] open steam://advertise/546560");

                // Without SteamVR, Play opens the store page.
                run.Send("click " + Store + "/620980");
                Assert.Contains("PlayGameConfirm", run.Tree("Popups"));
                run.Send("click Popups/PlayGameConfirm/Play");
                run.Send("wait 0.2");
                run.Logged("[shell32] open steam://advertise/620980");
                Assert.DoesNotContain("PlayGameConfirm", run.Tree("Popups"));

                using (new SteamVR())
                {
                    run.Send("wait 2");
                    run.Send("click " + Store + "/450390");
                    run.Send("click Popups/PlayGameConfirm/Play");
                    run.Send("wait 0.2");
                    run.Logged("[shell32] open steam://launch/450390");

                    run.Send("click " + Store + "/450390");
                    // Return closes the popup without launching anything.
                    run.Send("click Popups/PlayGameConfirm/Return");
                    Assert.DoesNotContain("PlayGameConfirm", run.Tree("Popups"));
                }
            }
        }

        [Fact]
        public void SteamClientModeShowsTheUserAndPlaysInstallsOrBuys()
        {
            // 450390 is installed and 546560 is purchased. avatar=64 shows up as a 64x64 avatar
            // texture.
            const string steam = "running=1\nlogged_on=1\npersona=Player One\ninstalled=450390\npurchases=546560:1700000000\navatar=64\n";
            // Logged off at start: the login button and tips show, my apps does not.
            using (var run = new LauncherRun(Hmd, steam: steam.Replace("logged_on=1", "logged_on=0"), prefs: "UseSteamApi=1\n"))
            {
                run.Until("Login button");
                // Gives the login state time to settle before my apps is opened.
                run.Send("wait 1.5");
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                var myApps = run.Tree("Canvas/MyApps");
                Assert.Contains("LoginTips", myApps);
                Assert.DoesNotContain("Content", myApps);
            }
            // Steam started after the launcher.
            using (var web = new WebStub())
            using (var run = new LauncherRun(Hmd, steam: "running=0\n", prefs: "UseSteamApi=1\n", web: web.Base))
            {
                run.Until("Login button");
                // Steam starting after the launcher is simulated by rewriting its state file
                // mid-run.
                File.WriteAllText(run.SteamState, steam);
                run.Until("Name text=\"Player One\"");
                run.Until("Avatar texture=64x64");
                var header = run.Tree("Canvas/Header/UserPanel");
                Assert.DoesNotContain("Login", header);
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                // Installed shows play and purchased-but-not-installed shows install; the two apps
                // the user doesn't own show buy.
                UntilTiles(run, MyApps, "450390 The Lab プレイ", "546560 Half-Life: Alyx インストール");
                Assert.DoesNotContain("LoginTips", run.Tree("Canvas/MyApps"));
                run.Send("click Canvas/Header/Tabs/StoreTab");
                UntilTiles(run, Store, "450390 The Lab プレイ", "546560 Half-Life: Alyx インストール", "620980 Beat Saber 購入", "617830 SUPERHOT VR 購入");

                // In client mode a playable tile launches at once with no confirm popup. A buy
                // tile opens the store through the Steam overlay, not the shell.
                run.Send("click " + Store + "/450390");
                run.Send("click " + Store + "/620980");
                run.Send("wait 0.2");
                run.Logged("[shell32] open steam://launch/450390");
                run.Logged("[steamapi] overlay store 620980");

                // Logging off shows the login button and tips and hides my apps.
                File.WriteAllText(run.SteamState, steam.Replace("logged_on=1", "logged_on=0"));
                // Up to 30 s for the launcher to notice the logoff.
                run.Until("Login button", 30);
                Assert.DoesNotContain("UserInfor", run.Tree("Canvas/Header/UserPanel"));
                run.Send("click Canvas/Header/Tabs/MyAppsTab");
                var myApps = run.Tree("Canvas/MyApps");
                Assert.Contains("LoginTips", myApps);
                Assert.DoesNotContain("Content", myApps);
            }
        }
    }
}
