/*
 * Keeps the account settings in config.json under Application.dataPath. GetJson reads that file,
 * or gives default values when it is missing. ConfirmWelcomeScreen writes the welcome screen's
 * choices there, swaps the welcome screen for the main menu and then calls
 * MainManager.LoadSettings.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static AppearanceManager;

public class AccountManager : MonoBehaviour
{
    /// <summary>
    /// Enum values are cast to and from dropdown indices, so their order must match the dropdown
    /// options built for the scene.
    /// </summary>
    public enum Languages { deutsch, english }
    public enum PermissionState { none, school, klasse }

    [Serializable]
    public class AccountData
    {
        public string username;
        public Languages language;
        public AppearanceMode appearance;
        public bool fullScreen;
        public PermissionState permissionState;
    }

    public TMP_InputField input_username;
    public TMP_Dropdown dd_language;
    public TMP_Dropdown dd_permission;
    public Toggle tg_darkmode;
    public Toggle tg_fullScreen;

    public MainManager mainManager;

    public static string path()
    {
        return Application.dataPath + "/config.json";
    }

    public static AccountData GetJson()
    {
        if (!File.Exists(path()))
            return new AccountData();
        return JsonUtility.FromJson<AccountData>(File.ReadAllText(path()));
    }

    public void SetUpWelcomeScreen()
    {
        // A new AccountData, not the saved file, so the controls always get defaults: no name,
        // deutsch, none, light and windowed.
        AccountData accountData = new AccountData();
        input_username.text = accountData.username;
        dd_language.value = (int)accountData.language;
        dd_permission.value = (int)accountData.permissionState;
        tg_darkmode.isOn = accountData.appearance == AppearanceMode.dark;
        tg_fullScreen.isOn = accountData.fullScreen;
    }

    public void ConfirmWelcomeScreen()
    {
        AccountData accountData = new AccountData();
        accountData.username = input_username.text;
        accountData.language = (Languages)dd_language.value;
        accountData.permissionState = (PermissionState)dd_permission.value;
        accountData.appearance = tg_darkmode.isOn ? AppearanceMode.dark : AppearanceMode.light;
        accountData.fullScreen = tg_fullScreen.isOn;
        // Replaces the whole file; File.WriteAllText throws if the dataPath folder does not exist.
        File.WriteAllText(path(), JsonUtility.ToJson(accountData));

        mainManager.welcomeScreen.SetActive(false);
        mainManager.mainMenuScreen.SetActive(true);
        mainManager.LoadSettings();
    }
}
