/*
 * Fills UI texts from two parallel string arrays by language, and picks between a German and an
 * English string based on the stored account language.
 */
using UnityEngine;
using TMPro;
using static AccountManager;

public class LanguageManager : MonoBehaviour
{
    public TextMeshProUGUI[] texts;

    public string[] deutsch;
    public string[] english;

    public void setLanguage(Languages language)
    {
        if(language == Languages.deutsch)
        {
            // The deutsch and english arrays need at least texts.Length entries; "/n" in a stored
            // string becomes a line break.
            for (int i = 0; i < texts.Length; i++)
                texts[i].text = deutsch[i].Replace("/n", "\n");
        }

        else if(language == Languages.english)
        {
            for (int i = 0; i < texts.Length; i++)
                texts[i].text = english[i].Replace("/n", "\n");
        }
    }

    public static string SetText(string deutsch, string english)
    {


        // Any language other than deutsch gets the English string.
        if (GetJson().language == Languages.english)
            return english;
        else if (GetJson().language == Languages.deutsch)
            return deutsch;
        else
            return english;
    }
}
