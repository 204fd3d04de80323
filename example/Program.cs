// The player's part: the scene built in code, run with commands from standard input (README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Parallel lists filled only by Label: entry i of texts is a label whose German and English
    /// texts are entry i of deutsch and english.
    /// </summary>
    static List<TextMeshProUGUI> texts;
    static List<string> deutsch, english;

    /// <summary>
    /// Builds the whole UI under a fresh Canvas and wires the managers' fields; it resets the label
    /// lists first, so a second call (the tests make one per Start) keeps no labels of the old
    /// scene.
    /// </summary>
    public static GameObject BuildScene()
    {
        texts = new List<TextMeshProUGUI>();
        deutsch = new List<string>();
        english = new List<string>();
        GameObject canvas = new GameObject("Canvas");
        GameObject managers = Child("Managers", canvas);
        MainManager main = managers.AddComponent<MainManager>();
        AccountManager account = main.accountManager = managers.AddComponent<AccountManager>();
        LanguageManager lanManager = main.lanManager = managers.AddComponent<LanguageManager>();
        AppearanceManager appearance = main.appearanceManager = managers.AddComponent<AppearanceManager>();
        CalendarManager calendar = managers.AddComponent<CalendarManager>();
        account.mainManager = appearance.mainManager = main;
        // Each public Sprite field of MainManager gets a Sprite named after the field minus its
        // image_ prefix, so a field image_x yields a sprite x, which is what SpriteOf in the tests
        // reads.
        foreach (var field in typeof(MainManager).GetFields().Where(f => f.FieldType == typeof(Sprite)))
            field.SetValue(main, new Sprite { name = field.Name.Replace("image_", "") });

        GameObject menu = main.mainMenuScreen = Child("MainMenuScreen", canvas);
        main.txt_username = Add<TextMeshProUGUI>("txt_username", menu);
        main.datetimeSubScreenScreen = Child("DatetimeSubScreen", menu);
        main.txt_datetime = Add<TextMeshProUGUI>("txt_datetime", main.datetimeSubScreenScreen);
        // The assignment inside the argument stores the new screen in MainManager before Opens
        // wires the buttons to it.
        main.bt_calculator = Opens("bt_calculator", "Taschenrechner", "Calculator", menu, main.calculationScreen = Child("CalculationScreen", canvas));
        main.bt_vertretungsplan = Opens("bt_vertretungsplan", "Vertretungsplan", "Substitution plan", menu, main.vertretungsplanScreen = Child("VertretungsplanScreen", canvas));
        GameObject calendarScreen = main.SchoolcalendarScreen = Child("SchoolcalendarScreen", canvas);
        main.bt_schoolcalendar = Opens("bt_schoolcalendar", "Schulkalender", "School calendar", menu, calendarScreen);
        // Added after the listener Opens registers, so the screen is already active when
        // OpenCalendar(false) runs.
        main.bt_schoolcalendar.onClick.AddListener(() => calendar.OpenCalendar(false));
        main.exitButton = NewButton("bt_exit", menu, "Beenden", "Exit", main.Quit).gameObject;
        main.settingsScreen = Child("SettingsScreen", canvas);
        main.txt_permission = Add<TextMeshProUGUI>("txt_permission", main.settingsScreen);
        main.creditsScreen = Child("CreditsScreen", canvas);
        main.autoUpdateScreen = Child("AutoUpdateScreen", canvas);
        main.txt_updateState = Add<TextMeshProUGUI>("txt_updateState", main.autoUpdateScreen);

        GameObject welcome = main.welcomeScreen = Child("WelcomeScreen", canvas);
        account.input_username = Add<TMP_InputField>("input_username", welcome);
        account.dd_language = Add<TMP_Dropdown>("dd_language", welcome);
        // The chosen index is cast to AccountManager.Languages, so Deutsch must be option 0 and
        // English option 1.
        account.dd_language.AddOptions(new List<string> { "Deutsch", "English" });
        account.dd_permission = Add<TMP_Dropdown>("dd_permission", welcome);
        // Options are the enum names in declaration order, so index and enum value agree: choose
        // dd_permission school selects 1.
        account.dd_permission.AddOptions(Enum.GetNames(typeof(AccountManager.PermissionState)).ToList());
        Label(account.tg_darkmode = Add<Toggle>("tg_darkmode", welcome), "Dunkelmodus", "Dark mode");
        Label(account.tg_fullScreen = Add<Toggle>("tg_fullScreen", welcome), "Vollbild", "Full screen");
        NewButton("bt_confirm", welcome, "Bestätigen", "Confirm", account.ConfirmWelcomeScreen);

        calendar.scrollRect = Add<ScrollRect>("ScrollView", calendarScreen);
        Add<VerticalLayoutGroup>("Content", calendar.scrollRect.gameObject);
        calendar.image_Loading = Child("image_Loading", calendarScreen);
        calendar.ConnectionErrorScreen = Child("ConnectionErrorScreen", calendarScreen);
        NewButton("bt_refresh", calendarScreen, "Aktualisieren", "Refresh", () => calendar.OpenCalendar(true));
        NewButton("bt_openInWeb", calendarScreen, "Im Browser öffnen", "Open in browser", calendar.OpenInWeb);
        NewButton("bt_deleteCalendarData", calendarScreen, "Anmeldung löschen", "Forget sign-in", calendar.DeleteCalendarData);
        // With a null parent these stay outside the Canvas tree, so GameObject.Find and the
        // rendered output never include them.
        calendar.verticalLayoutGroup = Add<VerticalLayoutGroup>("Content", null);
        calendar.horizontalLayout = Add<HorizontalLayoutGroup>("Row", null);
        calendar.txt_Date = Add<TextMeshProUGUI>("txt_Date", null);
        // No label and a no-op click, since de and onClick are null; Summary and Description
        // become the button's children.
        calendar.eventElement = NewButton("EventElement", null, null, null, null);
        Add<TextMeshProUGUI>("Summary", calendar.eventElement);
        Add<TextMeshProUGUI>("Description", calendar.eventElement);
        (calendar.colorHausaufgabe, calendar.colorTest, calendar.colorErinnerung, calendar.colorInformation, calendar.colorVideokonferenz, calendar.colorSpecific) =
            (new Color(0, 0, 1), new Color(1, 0, 0), new Color(1, 1, 0), new Color(0, 1, 0), new Color(1, 0, 1), new Color(0.5f, 0.5f, 0.5f));

        appearance.backgrounds = new[] { menu, welcome, calendarScreen }.Select(screen => screen.AddComponent<Image>()).ToArray();
        (appearance.colorLight, appearance.colorDark) = (new Color(1, 1, 1), new Color(0.1f, 0.1f, 0.1f));
        lanManager.texts = texts.ToArray();
        lanManager.deutsch = deutsch.ToArray();
        lanManager.english = english.ToArray();
        return canvas;
    }

    static GameObject Child(string name, GameObject parent)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent?.transform);
        return child;
    }

    static T Add<T>(string name, UnityEngine.Object parent) where T : Component, new()
    {
        // The parent may be a Component, whose GameObject is then used, or a GameObject; null
        // gives a top-level object.
        return Child(name, (parent as Component)?.gameObject ?? parent as GameObject).AddComponent<T>();
    }

    // A text of LanguageManager, German at first.
    static void Label(UnityEngine.Object parent, string de, string en)
    {
        // The label is a child named label; appending to all three lists together keeps their
        // indices aligned.
        texts.Add(Add<TextMeshProUGUI>("label", parent));
        texts.Last().text = de;
        deutsch.Add(de);
        english.Add(en);
    }

    static Button NewButton(string name, GameObject parent, string de, string en, Action onClick)
    {
        Button button = Add<Button>(name, parent);
        // Button.image returns this Image, and the calendar tests read event colours from it.
        button.gameObject.AddComponent<Image>();
        // A null listener becomes an empty one, since invoking a null call would throw.
        button.onClick.AddListener(onClick ?? (() => { }));
        if (de != null)
            Label(button, de, en);
        return button;
    }

    // A main-menu button opening its screen, and the screen's back button.
    static Button Opens(string name, string de, string en, GameObject menu, GameObject screen)
    {
        // The back button hides this screen and shows the menu; the open button below does the
        // reverse.
        NewButton("bt_back", screen, "Zurück", "Back", () => { screen.SetActive(false); menu.SetActive(true); });
        return NewButton(name, menu, de, en, () => { menu.SetActive(false); screen.SetActive(true); });
    }

    public static void Command(string line)
    {
        // At most three words, so the text after the object name may hold spaces: type
        // input_username Max Power enters Max Power.
        string[] words = line.Split(new[] { ' ' }, 3);
        // Find sees only active objects; click on a missing or inactive target does nothing, while
        // the other verbs need the target to exist.
        GameObject target = GameObject.Find(words[1]);
        if (words[0] == "click")
            target?.GetComponent<Button>()?.OnPointerClick();
        else if (words[0] == "type")
            target.GetComponent<TMP_InputField>().text = words[2];
        else if (words[0] == "choose")
            target.GetComponent<TMP_Dropdown>().value = target.GetComponent<TMP_Dropdown>().options.IndexOf(words[2]);
        else if (words[0] == "set")
            target.GetComponent<Toggle>().isOn = words[2] == "on";
    }

    /// <summary>
    /// Runs the scene, then reads commands until standard input ends or Application.quitting fires,
    /// printing the screens whenever they change.
    /// </summary>
    static void Main()
    {
        bool quit = false;
        string shown = null;
        Application.quitting += () => quit = true;
        Player.Run(BuildScene());
        Player.Settle(Show);
        // Each line is posted to the context Player.Run installed, and Settle in the loop's third
        // part runs it before the next ReadLine; this matters because every posted lambda captures
        // the loop's single line variable.
        for (string line; !quit && (line = Console.ReadLine()) != null; Player.Settle(Show))
            SynchronizationContext.Current.Post(_ => Command(line), null);

        void Show()
        {
            string screens = Player.Render();
            if (screens != shown)
                Console.Write(shown = screens);
        }
    }
}
