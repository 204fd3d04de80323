/*
 * Applies the saved light or dark mode. SetAppearance reads it from config.json into the static
 * selectedAppearanceMode, colours each background Image and has MainManager refresh its buttons,
 * while SetSprite picks one of two sprites by that mode.
 */
using UnityEngine;
using UnityEngine.UI;
using static AccountManager;

public class AppearanceManager : MonoBehaviour
{
    public enum AppearanceMode { light, dark }

    public static AppearanceMode selectedAppearanceMode;

    public Image[] backgrounds;
    public Color colorLight;
    public Color colorDark;

    public MainManager mainManager;

    public static Sprite SetSprite(Sprite light, Sprite dark)
    {
        if (selectedAppearanceMode == AppearanceMode.dark)
            return dark;
        return light;
    }

    public void SetAppearance()
    {
        selectedAppearanceMode = GetJson().appearance;
        foreach (Image background in backgrounds)
            background.color = selectedAppearanceMode == AppearanceMode.dark ? colorDark : colorLight;
        mainManager.SetMainMenuButtons();
    }
}
