/*
 * Checks the example's scene in-process, driving it with the same text commands the example reads,
 * against servers started from the stubs folder. Scene.Start copies the built player into a fresh
 * temporary folder, makes it the current directory and data path, points the calendar and update
 * URLs at local ports and runs the scene until it settles; Serving starts a server and waits for
 * its port before the test runs. The tests share static state such as Application's fields,
 * environment variables and the current directory, so parallel runs are disabled.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Scene;
using static UnityEngine.GameObject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Scene
{
    /// <summary>
    /// Four levels above the test assembly's folder; Start copies {Repo}bin/Debug/net48 and Serving
    /// starts servers from {Repo}stubs.
    /// </summary>
    public static readonly string Repo = AppDomain.CurrentDomain.BaseDirectory + "/../../../../";

    // A copy of the built player as working folder, servers on this machine, the example's scene run until it settles.
    public static string Start(string config = null, string version = "1.0")
    {
        // A new GUID folder per Start gives each run its own empty parent, which the update tests
        // inspect for installed copies.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "SchoolApp");
        Bash($"mkdir -p {folder} && cp -r {Repo}bin/Debug/net48/. {folder}").WaitForExit();
        Directory.SetCurrentDirectory(folder);
        // Set by hand because the stub computes dataPath once from the base directory, not from
        // the current one.
        Application.dataPath = folder + "/SchoolApp_Data";
        Application.version = version;
        Environment.SetEnvironmentVariable("SCHOOLAPP_UPDATE_URL", "http://127.0.0.1:8094/SchoolApp");
        Environment.SetEnvironmentVariable("SCHOOLAPP_CALENDAR_URL", "http://127.0.0.1:8093/");
        // Static, so a previous test's dark mode would otherwise carry into this one.
        AppearanceManager.selectedAppearanceMode = AppearanceManager.AppearanceMode.light;
        // Written before Player.Run so Awake and Start already see it; with no config the welcome
        // screen shows.
        if (config != null)
            File.WriteAllText(AccountManager.path(), config);
        Player.Run(Program.BuildScene());
        Player.Settle();
        return folder;
    }

    // Runs test while a server of stubs/ runs on port, the last word of command.
    public static void Serving(string command, Action test)
    {
        // exec makes bash become the server process, so Kill in finally stops the server itself.
        Process server = Bash($"cd {Repo}stubs && exec {command}");
        try
        {
            // Tries a TCP connection every 100 ms, up to 100 times, until one succeeds; the port
            // is the command's last word, e.g. 8093.
            for (int i = 0; i < 100 && new TcpClient().ConnectAsync("127.0.0.1", int.Parse(command.Split(' ').Last())).ContinueWith(t => t.IsFaulted).Result; i++)
                Thread.Sleep(100);
            test();
        }
        finally
        {
            server.Kill();
        }
    }

    static Process Bash(string command) => Process.Start(new ProcessStartInfo("bash", $"-c \"{command}\"") { UseShellExecute = false });

    /// <summary>
    /// Commands run directly, not posted; the settle afterwards lets posted work and coroutines
    /// finish before assertions, and Do() with no commands only settles.
    /// </summary>
    public static void Do(params string[] commands)
    {
        foreach (string command in commands)
            Program.Command(command);
        Player.Settle();
    }

    /// <summary>
    /// First active text in the object's subtree, the object itself first, so for a button it is
    /// its label.
    /// </summary>
    public static string LabelOf(string name) => Find(name).transform.GetComponentInChildren<TextMeshProUGUI>().text;
    public static string SpriteOf(string name) => Find(name).GetComponent<Image>().sprite.name;
}

public class MainMenuTests
{
    [Fact]
    public void FirstStartShowsTheWelcomeScreenWhoseConfirmSavesAndLoadsTheSettings()
    {
        Start();
        Assert.Null(Find("MainMenuScreen"));
        Assert.Equal((960, 540, false), (Screen.width, Screen.height, Screen.fullScreen));

        Do("type input_username Max", "choose dd_language English", "choose dd_permission school", "set tg_darkmode on", "click bt_confirm");

        // Enums are written as numbers: English, school and dark are each 1.
        Assert.Equal("{\"username\":\"Max\",\"language\":1,\"appearance\":1,\"fullScreen\":false,\"permissionState\":1}", File.ReadAllText(AccountManager.path()));
        Assert.Null(Find("WelcomeScreen"));
        Assert.Equal("Max", LabelOf("txt_username"));
        Assert.Equal("Calculator", LabelOf("bt_calculator"));
        Assert.Equal("btcalculator_darkmode_enabled", SpriteOf("bt_calculator"));
    }

    [Fact]
    public void SavedFullScreenDarkGermanSettingsShowClockAndExitButton()
    {
        // The clock text is compared with times taken before and after Start, so a minute turning
        // over during start-up still passes.
        string now = DateTime.Now.ToShortTimeString() + "\n" + DateTime.Today.ToLongDateString();
        Start("{\"appearance\":\"dark\",\"fullScreen\":true}");

        Assert.Null(Find("WelcomeScreen"));
        Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal("Taschenrechner", LabelOf("bt_calculator"));
        Assert.Equal(new Color(0.1f, 0.1f, 0.1f), Find("MainMenuScreen").GetComponent<Image>().color);
        Assert.Contains(LabelOf("txt_datetime"), new[] { now, DateTime.Now.ToShortTimeString() + "\n" + DateTime.Today.ToLongDateString() });
        bool quit = false;
        Application.quitting += () => quit = true;
        Do("click bt_exit");
        Assert.True(quit);
    }

    [Theory]
    [InlineData("none", false, false)]
    [InlineData("school", true, false)]
    [InlineData("klasse", true, true)]
    public void PermissionEnablesTheMainMenuButtons(string permission, bool vertretungsplan, bool schoolcalendar)
    {
        Start("{\"permissionState\":\"" + permission + "\"}");

        Assert.Equal(vertretungsplan, Find("bt_vertretungsplan").GetComponent<Button>().enabled);
        Assert.Equal(schoolcalendar ? "btschoolcalendar_enabled" : "btschoolcalendar_disabled", SpriteOf("bt_schoolcalendar"));
        Do("click bt_schoolcalendar");
        Assert.Equal(schoolcalendar, Find("SchoolcalendarScreen") != null);
    }
}

public class CalendarTests
{
    const string Klasse = "{\"permissionState\":\"klasse\"}";
    static readonly string Events = Path.GetTempPath() + "events.json";

    // An event on today + day in the API's shape: from and to as "HH:mm", or all-day without them.
    static string Event(string summary, string colorId, int day, string from = null, string to = null)
    {
        // Event("Info", "5", 7, "08:00", "09:00") starts at dateTime <date>T08:00:00 plus the
        // local offset such as +01:00; without from and to, both ends are just the date.
        string date = DateTime.Today.AddDays(day).ToString("yyyy-MM-dd");
        Func<string, string> at = time => time == null ? $"{{\"date\":\"{date}\"}}" : $"{{\"dateTime\":\"{date}T{time}:00{DateTime.Now:zzz}\"}}";
        return $"{{\"summary\":\"{summary}\",\"description\":\"d\",\"colorId\":\"{colorId}\",\"start\":{at(from)},\"end\":{at(to)}}}";
    }

    static void Write(params string[] events) => File.WriteAllText(Events, "[" + string.Join(",", events) + "]");
    static void Serving(Action test) => Scene.Serving($"python3 calendar_server.py {Events} 8093", test);

    static T[] Content<T>() => Find("ScrollView").GetComponent<ScrollRect>().content.GetComponentsInChildren<T>();
    static string[] Texts(string name) => Content<TextMeshProUGUI>().Where(text => text.gameObject.name == name).Select(text => text.text).ToArray();

    [Theory]
    [InlineData("deutsch", "Heute", "Morgen", "de-DE")]
    [InlineData("english", "Today", "Tomorrow", "en-US")]
    public void LoadsTheNext30DaysByDayWithColouredEvents(string language, string today, string tomorrow, string culture)
    {
        Start("{\"language\":\"" + language + "\",\"permissionState\":\"klasse\"}");
        Write(Event("Test", "11", 0, "00:00", "23:59"), Event("Hausaufgabe", "10", 1), Event("Info", "5", 7, "08:00", "09:00"), Event("Video", "3", 7, "10:00", "11:00"), Event("Sport", "1", 7, "12:00", "13:00"));
        Serving(() =>
        {
            Do("click bt_schoolcalendar");

            DateTime week = DateTime.Today.AddDays(7);
            Assert.Equal(new[] { today + ", " + DateTime.Today.ToShortDateString(), tomorrow + ", " + DateTime.Today.AddDays(1).ToShortDateString(),
                new CultureInfo(culture).DateTimeFormat.GetDayName(week.DayOfWeek) + ", " + week.ToShortDateString() }, Texts("txt_Date"));
            // Buttons per row: the three days with events hold 1, 1 and 3, after a row with none.
            Assert.Equal(new[] { 0, 1, 1, 3 }, Content<HorizontalLayoutGroup>().Select(row => row.GetComponentsInChildren<Button>().Length));
            CalendarManager calendar = Find("Managers").GetComponent<CalendarManager>();
            // Colours in event order trace the colorIds: 11 test, 10 Hausaufgabe, 5 information, 3
            // Videokonferenz, 1 specific.
            Assert.Equal(new[] { calendar.colorTest, calendar.colorHausaufgabe, calendar.colorInformation, calendar.colorVideokonferenz, calendar.colorSpecific }, Content<Button>().Select(e => e.image.color));
            // The timed event's description starts with its from - to line; the all-day one shows
            // only its text.
            Assert.Equal(new[] { "00:00 - 23:59\nd", "d" }, Texts("Description").Take(2));
        });
    }

    [Fact]
    public void ReloadsWithin5MinutesOnlyOnRefreshWithEveryHeader()
    {
        string test = Event("Test", "11", 0, "00:00", "23:59");
        Start(Klasse);
        Write(test);
        Serving(() =>
        {
            Do("click bt_schoolcalendar");
            Write(test, Event("Video", "3", 0, "00:00", "23:59"));
            // Reopening shortly after the first load still shows only Test, though the server now
            // also has Video.
            Do("click bt_back", "click bt_schoolcalendar");
            Assert.Equal(new[] { "Test" }, Texts("Summary"));

            Do("click bt_refresh");
            Assert.Equal(new[] { "Test", "Video" }, Texts("Summary"));
            // A single date row after refresh shows the old content was replaced, not appended to.
            Assert.Single(Texts("txt_Date"));
        });
    }

    [Fact]
    public void UnreachableServerShowsTheConnectionErrorAndTheSignInCanBeForgotten()
    {
        Start(Klasse);
        Do("click bt_schoolcalendar");
        Assert.NotNull(Find("ConnectionErrorScreen"));
        Assert.Null(Find("image_Loading"));

        Do("click bt_deleteCalendarData");
        Assert.False(Directory.Exists("token.json"));
        Do("click bt_refresh"); // a sign-in, failing on Mono
        // Starts a load directly; Do() then settles so its posted work runs before Exception is
        // checked.
        var load = Find("Managers").GetComponent<CalendarManager>().LoadCalendar(true);
        Do();
        Assert.Null(load.Exception);
    }
}

public class UpdateTests
{
    static void Serving(string version, Action test)
    {
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        // Arguments: the served version, the build to serve, a fresh temporary folder and port
        // 8094, the one SCHOOLAPP_UPDATE_URL points to.
        Scene.Serving($"./update_server.sh {version} {Repo}bin/Debug/net48 {Path.GetTempPath()}{Guid.NewGuid()} 8094", test);
    }

    [Fact]
    public void NewerVersionInstallsBesideStartsAndCleansUp()
    {
        Serving("1.1", () =>
        {
            bool quit = false;
            // Registered before Start, since the update runs and quits while Start settles.
            Application.quitting += () => quit = true;
            string folder = Start("{}");
            string installed = Path.GetDirectoryName(folder) + "/SchoolApp-1.1";

            Assert.True(quit);
            Assert.True(File.Exists(installed + "/SchoolApp_Data/config.json"));
            // Waits up to 20 s for new.txt to disappear, as the started copy cleans up on its own.
            for (int i = 0; i < 200 && File.Exists(installed + "/new.txt"); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(installed + "/new.txt"));
            Assert.False(Directory.Exists(folder));
        });
    }

    [Theory]
    [InlineData("1.0", "1.0")]
    [InlineData("2.0", "1.5")]
    [InlineData("1.0", "1.1b")]
    public void NoNewerVersionLeavesEverythingAlone(string version, string served)
    {
        Serving(served, () =>
        {
            string folder = Start("{}", version);

            Assert.Equal(new[] { folder }, Directory.GetDirectories(Path.GetDirectoryName(folder)));
            Assert.Null(Find("AutoUpdateScreen"));
        });
    }
}
