/*
 * Drives the main menu. On start it shows one screen, loads the stored account settings or falls
 * back to the welcome screen, keeps a clock running, then either finishes a pending update or
 * checks for one. The self-update downloads a version string, compares it part by part with
 * Application.version, unpacks the new build into a folder next to the current install, and leaves
 * a new.txt there naming the old install folder. It then moves config.json over and starts the new
 * executable, whose first start deletes the old folder and the startup shortcut. Which buttons are
 * available follows the stored permission state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static AccountManager;

public class MainManager : MonoBehaviour
{
    /// <summary>
    /// Path of the database file inside the data folder.
    /// </summary>
    public static string dbPath()
    {
        return Application.dataPath + "/Datenbank.accdb";
    }

    static string updateUrl()
    {
        // The update base address comes from the SCHOOLAPP_UPDATE_URL environment variable when it
        // is set, otherwise from a built-in default.
        return Environment.GetEnvironmentVariable("SCHOOLAPP_UPDATE_URL") ?? "https://downloads.example/SchoolApp";
    }

    public GameObject mainMenuScreen;
    public GameObject SchoolcalendarScreen;
    public GameObject vertretungsplanScreen;
    public GameObject settingsScreen;
    public GameObject calculationScreen;
    public GameObject welcomeScreen;
    public GameObject datetimeSubScreenScreen;
    public GameObject autoUpdateScreen;
    public GameObject creditsScreen;

    public GameObject exitButton;

    public Button bt_calculator;
    public Button bt_vertretungsplan;
    public Button bt_schoolcalendar;

    public Sprite image_btcalculator_enabled;
    public Sprite image_btcalculator_darkmode_enabled;

    public Sprite image_btvetretungsplan_enabled;
    public Sprite image_btvetretungsplan_darkmode_enabled;
    public Sprite image_btvetretungsplan_disabled;
    public Sprite image_btvetretungsplan_darkmode_disabled;

    public Sprite image_btschoolcalendar_enabled;
    public Sprite image_btschoolcalendar_darkmode_enabled;
    public Sprite image_btschoolcalendar_disabled;
    public Sprite image_btschoolcalendar_darkmode_disabled;

    public TextMeshProUGUI txt_username;
    public TextMeshProUGUI txt_datetime;
    public TextMeshProUGUI txt_permission;
    public TextMeshProUGUI txt_updateState;

    public AccountManager accountManager;
    public LanguageManager lanManager;
    public AppearanceManager appearanceManager;

    private void Awake()
    {
        mainMenuScreen.SetActive(true);
        SchoolcalendarScreen.SetActive(false);
        vertretungsplanScreen.SetActive(false);
        settingsScreen.SetActive(false);
        calculationScreen.SetActive(false);
        welcomeScreen.SetActive(false);
        datetimeSubScreenScreen.SetActive(false);
        exitButton.SetActive(false);
        autoUpdateScreen.SetActive(false);
        creditsScreen.SetActive(false);

        // The restricted buttons start disabled; SetMainMenuButtons enables them according to
        // permission once the settings load.
        bt_vertretungsplan.enabled = false;
        bt_schoolcalendar.enabled = false;

        // Not awaited; the clock loop keeps running for the life of the app.
        UpdateDatetime();
        // A stored account file means a returning user; otherwise the welcome screen is set up in
        // a 960x540 window.
        if (File.Exists(AccountManager.path()))
            LoadSettings();
        else
        {
            welcomeScreen.SetActive(true);
            mainMenuScreen.SetActive(false);
            accountManager.SetUpWelcomeScreen();

            Screen.SetResolution(960, 540, false);
        }
        StartCoroutine(AfterStart());
    }

    private System.Collections.IEnumerator AfterStart()
    {
        autoUpdateScreen.SetActive(true);
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // Points at the parent of the data folder, which is the install folder. Example: a
        // dataPath of D/SchoolApp-X/SchoolApp_Data gives D/SchoolApp-X/new.txt, where
        // CheckForUpdates writes the file.
        string filePathNewTxt = Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")) + "/new.txt";

        if (File.Exists(filePathNewTxt))
        {
            // The file holds the previous install folder, written by the older build's update
            // step.
            string path = File.ReadAllText(filePathNewTxt);
            

            DeleteFilesInFolder(path);

            File.Delete(filePathNewTxt);


            // Removes a shortcut named after the product from the user's Startup folder, if one is
            // present.
            if(File.Exists(string.Format("{0}\\{1}.lnk", Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName)))
                    File.Delete(string.Format("{0}\\{1}.lnk", Environment.GetFolderPath(Environment.SpecialFolder.Startup), Application.productName));

            // No update check runs in this branch, so the overlay is hidden here; on the other
            // branch CheckForUpdates hides it itself.
            autoUpdateScreen.SetActive(false);
        }
        else
            CheckForUpdates();
    }

    async Task UpdateDatetime()
    {
        while (true)
        {
            txt_datetime.text = DateTime.Now.ToShortTimeString() + "\n" + DateTime.Today.ToLongDateString();
            // Sleeps until the next full minute so the displayed minute changes on time; e.g. at
            // second 42 it waits 18000 ms.
            await Task.Delay((60 - DateTime.Now.Second) * 1000);
        }
                
    }

    public void LoadSettings()
    {
        AccountData accountData = GetJson();
        SetMainMenuButtons();
        txt_username.text = accountData.username;
        lanManager.setLanguage(accountData.language);
        // The appearance is switched only when the stored mode differs from the one currently
        // selected.
        if(accountData.appearance != AppearanceManager.selectedAppearanceMode)
            appearanceManager.SetAppearance();



        // Full screen runs at 1920x1080 with the clock panel and exit button shown; windowed mode
        // hides both.
        if (accountData.fullScreen)
        { 
            Screen.SetResolution(1920, 1080, true); 
            datetimeSubScreenScreen.SetActive(true);
            exitButton.SetActive(true); 
        }
        else
        {
            Screen.SetResolution(960, 540, false);
            datetimeSubScreenScreen.SetActive(false);
            exitButton.SetActive(false);
        }
    }

    public void SetMainMenuButtons()
    {
        // Each call passes the normal sprite and its darkmode counterpart.
        bt_calculator.image.sprite = AppearanceManager.SetSprite(image_btcalculator_enabled, image_btcalculator_darkmode_enabled);

        // Both restricted buttons are reset to disabled first, so repeated calls reflect only the
        // current permission.
        bt_schoolcalendar.enabled = false;
        bt_schoolcalendar.image.sprite = AppearanceManager.SetSprite(image_btschoolcalendar_disabled, image_btschoolcalendar_darkmode_disabled);

        bt_vertretungsplan.enabled = false;
        bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_disabled, image_btvetretungsplan_darkmode_disabled);



        AccountData accountData = GetJson();

        // school unlocks only the vertretungsplan button; klasse unlocks it and the school
        // calendar button; any other state leaves both disabled.
        if (accountData.permissionState == PermissionState.school)
        {
            
            bt_vertretungsplan.enabled = true;
            bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_enabled, image_btvetretungsplan_darkmode_enabled);
        }
        if (accountData.permissionState == PermissionState.klasse)
        {
            bt_vertretungsplan.enabled = true;
            bt_vertretungsplan.image.sprite = AppearanceManager.SetSprite(image_btvetretungsplan_enabled, image_btvetretungsplan_darkmode_enabled);

            bt_schoolcalendar.enabled = true;
            bt_schoolcalendar.image.sprite = AppearanceManager.SetSprite(image_btschoolcalendar_enabled, image_btschoolcalendar_darkmode_enabled);

        }
    }

    public void Quit()
    {
        Application.Quit();
    }

    //checking for updates
    public async Task CheckForUpdates()
    {
        autoUpdateScreen.SetActive(true);
        txt_updateState.text = LanguageManager.SetText("Suche nach Updates", "Searching for Updates");
        // The editor never self-updates.
        if (Application.isEditor)
        {
            autoUpdateScreen.SetActive(false);
            return;
        }
        try
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                using (WebClient client = new WebClient())
                {
                    string latestVersionString = (await client.DownloadStringTaskAsync(updateUrl() + "/Data/version.txt")).Trim();
                    // A reply that is empty or contains anything other than digits and dots ends
                    // the check without an update.
                    if (!IsVersionString(latestVersionString))
                    {
                        autoUpdateScreen.SetActive(false);
                        return;
                    }
                    string[] currentVersion = Application.version.Split('.');
                    string[] latestVersion = latestVersionString.Split('.');
                    // Compares part by part from the left: the first larger latest part triggers
                    // the update, and the first smaller one stops the check. Example: current
                    // 1.4.2 and latest 1.5.0 are equal at part 0, then 4 < 5 at part 1, so it
                    // updates. A latest string with fewer parts throws on indexing, and the catch
                    // ends the check.
                    for (int i = 0; i < currentVersion.Length; i++)
                    {
                        if (Int32.Parse(currentVersion[i]) < Int32.Parse(latestVersion[i]))
                        {
                            txt_updateState.text = LanguageManager.SetText("Installiere Updates", "Installing Updates");
                            string sourcePath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\SchoolAppBuild-" + latestVersionString + "-zip.zip";
                            // Built from two levels above dataPath, the folder that contains the
                            // install. Example: a dataPath of D/SchoolApp-X/SchoolApp_Data gives
                            // D\SchoolApp-<latest>, a sibling of the running install.
                            string destinationPath = Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")).Remove(Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")).LastIndexOf("/")) + "\\SchoolApp-" + latestVersionString;
                            string copyPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\SchoolAppBuild-" + latestVersionString + "-folder";
                            await client.DownloadFileTaskAsync(updateUrl() + "/archive/refs/heads/Data.zip", sourcePath);
                            // The archive must hold a top folder named SchoolApp-Data, which is
                            // moved to become the new install; the later Directory.Delete needs
                            // the extraction folder to be empty by then.
                            System.IO.Compression.ZipFile.ExtractToDirectory(sourcePath, copyPath);
                            File.Delete(sourcePath);
                            Directory.Move(copyPath + "\\SchoolApp-Data", destinationPath);
                            Directory.Delete(copyPath);
                            txt_updateState.text = LanguageManager.SetText("Kopiere Daten", "Copying files");
                            File.Create(destinationPath + "\\new.txt").Close();
                            // Records the old install folder, which the new build's AfterStart
                            // deletes on its first start.
                            File.WriteAllText(destinationPath + "\\new.txt", Application.dataPath.Remove(Application.dataPath.LastIndexOf("/")));
                            // Carries the settings over into the new build's data folder.
                            if (File.Exists(Application.dataPath + "/config.json"))
                                File.Move(Application.dataPath + "/config.json", destinationPath + "/SchoolApp_Data/config.json");
                            txt_updateState.text = LanguageManager.SetText("Starte neue Version", "Starting new version");
                            System.Diagnostics.Process.Start(destinationPath + "/SchoolApp.exe");
                            Application.Quit();
                            // Quit is only requested here; after the loop ends, the line after the
                            // try still runs and hides the overlay.
                            break;
                        }
                        else if (Int32.Parse(currentVersion[i]) > Int32.Parse(latestVersion[i]))
                            break;
                    }
                }
            }
        }
        catch
        {

        }
        // Every failure is swallowed by the catch above, so a failed check or update only hides
        // the overlay.
        autoUpdateScreen.SetActive(false);
    }
    private static bool IsVersionString(string version)
    {
        // An empty string is rejected. Consecutive dots still pass here and later fail in
        // Int32.Parse inside the try.
        if (version.Length == 0)
            return false;
        foreach (char c in version)
        {
            if ((c < '0' || c > '9') && c != '.')
                return false;
        }
        return true;
    }

    /// <summary>
    /// Deletes depth-first: the files, then each subfolder, then the folder itself. Any exception
    /// ends that level silently; a parent whose child failed is then not empty, so its own
    /// non-recursive Directory.Delete throws and is swallowed too.
    /// </summary>
    void DeleteFilesInFolder(string folderPath)
    {
        try
        {
            
            string[] files = Directory.GetFiles(folderPath);
            foreach (string file in files)
            {
                
                File.Delete(file);
            }

            // Löschen von Unterordnern rekursiv
            string[] subdirectories = Directory.GetDirectories(folderPath);
            foreach (string subdirectory in subdirectories)
            {
                DeleteFilesInFolder(subdirectory);
            }
            Directory.Delete(folderPath);
        }
        catch
        {
            
        }

        
    }
}
