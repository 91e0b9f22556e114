/*
 * Returns strings in the language named in GameState, keeping the parsed language and reparsing
 * only when the stored name changes.
 */
using UnityEngine;

public static class LocalizationManager
{
    //GameState.GetLanguage parses a new language each call, so keep the one for the current name
    private static DBSLanguage currentLanguage;
    private static string currentLanguageName;

    public static string GetString(DBSString str) {
        GameState.Singleton.Load();
        // Reparses when nothing is cached or the stored name differs from the cached one.
        if (currentLanguage == null || currentLanguageName != GameState.Singleton._language) {
            currentLanguageName = GameState.Singleton._language;
            currentLanguage = GameState.Singleton.GetLanguage();
        }
        return currentLanguage.GetString(str);
    }

    public static void SetLanguage(DBSLanguage lang) {
        GameState.Singleton.SetLanguage(lang);
        // The choice is saved straight after it is set.
        GameState.Singleton.Save();
    }

    public static DBSLanguage GetDefaultLanguage() {
        // Any system language but French or Spanish falls back to English.
        switch (Application.systemLanguage) {
            case SystemLanguage.French:
                return DBSLanguage.French;
            case SystemLanguage.Spanish:
                return DBSLanguage.Spanish;
            default:
                return DBSLanguage.English;
        }
    }
}
