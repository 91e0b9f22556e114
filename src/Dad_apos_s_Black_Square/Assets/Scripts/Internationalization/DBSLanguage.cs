/*
 * Loads per-language text from the resource Languages/<name>, where each line holds a quoted key
 * and a quoted value. A file is read on first use and kept in a dictionary. GetString falls back
 * to English for a missing key, and to an empty string when English lacks it too.
 * VerifyAllLanguageStrings checks that Spanish and French define every English key.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class DBSLanguage
{
    public static DBSLanguage English = new DBSLanguage("english");
    public static DBSLanguage Spanish = new DBSLanguage("spanish");
    public static DBSLanguage French = new DBSLanguage("french");

    private string language;

    private DBSLanguage(string lang) {
        language = lang;
    }

    private Dictionary<string, string> stringDictionary;

    //don't call this outside of the native language script!
    public string GetString(DBSString str) {
        LoadLanguage();
        string val = null;
        stringDictionary.TryGetValue(str.Key, out val);
        // A missing key falls back to English and is logged; a key missing from English itself
        // returns an empty string.
        if (val == null) {
            //default to english first, then blatantly say there's a problem
            if (language == English.language) {
                Debug.LogError(string.Format("Couldn't find english translation for key {0}. returning empty string.", str.Key));
                return string.Empty;
            }
            var engstring = English.GetString(str);
            Debug.LogError(string.Format("Couldn't find {0} translation for {1}. Defaulting to English: {2}", language, str.Key, engstring));
            val = engstring;
        }
        // Turns the two characters backslash and n from the file into a real line break.
        val = val.Replace("\\n", "\n");
        return val;
    }

    private bool hasLoaded;

    public bool ContainsKey(string key) {
        LoadLanguage();
        return stringDictionary.ContainsKey(key);
    }

    public override string ToString() {
        return language;
    }

    /// <summary>
    /// Updates hasLoaded
    /// </summary>
    /// <returns>Whether or not loading was successful</returns>
    private bool LoadLanguage() {
        if (hasLoaded) {
            return true;
        }
        // Set before loading, so a missing file is tried only once for each instance.
        hasLoaded = true;

        var path = "Languages/" + this.language;
        var text = Resources.Load<TextAsset>(path);
        if (text == null) {
            Debug.LogError("couldn't find resource " + path);
            return false;
        }
        var fileText = text.text;
        // Both Windows and Unix line ends split lines, and blank lines are dropped.
        var lines = fileText.Split(new string[] {"\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
        // Matches two quoted, non-empty strings split by whitespace; a value cannot hold a quote,
        // and lines that do not match are logged and skipped.
        var regex = new Regex("\"([^\"]+)\"\\s+\"([^\"]+)\"");
        stringDictionary = new Dictionary<string, string>();
        foreach (var l in lines) {
            var match = regex.Match(l);
            if (!match.Success) {
                Debug.LogError("couldn't regex match on line=" + l + " in file " + path);
                continue;
            }
            // For a line like "A" "B" the key A maps to B; a key given twice keeps its later
            // value.
            stringDictionary[match.Groups[1].Value] = match.Groups[2].Value;
        }
        return true;
    }

    /// <summary>
    /// Logs each English key that Spanish or French lacks; keys found only in those files are not
    /// reported.
    /// </summary>
    public static void VerifyAllLanguageStrings() {
        //have to load this to construct the db strining
        English.LoadLanguage();
        var dict = English.stringDictionary;
        var allOtherLanguages = new DBSLanguage[] { Spanish, French };
        foreach (var lang in allOtherLanguages) {
            lang.LoadLanguage();
            foreach (var entry in dict) {
                if (! lang.stringDictionary.ContainsKey(entry.Key)) {
                    Debug.LogError("language " + lang.language + " doesn't contain a definition for " + entry.Key);
                }
            }
        }
    }

    public static DBSLanguage Parse(string langStr) {
        // Each call builds a new instance, and English is returned when the named file cannot be
        // loaded.
        var lang = new DBSLanguage(langStr);
        if (lang.LoadLanguage()) {
            return lang;
        }
        Debug.LogError("couldn't create language " + langStr + " defaulting to english");
        return English;
    }
}
