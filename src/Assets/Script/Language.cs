/*
 * Describes a selectable UI language by locale code and display name. The default list is built
 * from the locales that Mgl.I18n reports as built in, with display names for English and the two
 * Chinese variants. Other language files are stored as JSON under the app's persistent data
 * folder.
 */
using UnityEngine;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using LitJson;
using System;
using Mgl;

public class Language {

    public string locale;
    public string displayName;
    public int version;
    public int priority;

    public Language() { }

    public static Language getInstance(string aLocale, string aDisplayName) {
        Language obj = new Language();
        obj.locale = aLocale;
        obj.displayName = aDisplayName;
        
        return obj;
    }

    public static List<Language> getDefaultLanguageList() {
        string[] locales = Mgl.I18n.GetLocaleArray();
        List<Language> lanList = new List<Language>();
        foreach (var locale in locales) {
            string name = getLocaleDisplayName(locale);
            Language lan = getInstance(locale, name);
            lanList.Add(lan);
        }
        return lanList;
    }

    /// <summary>
    /// Any locale other than the three listed returns null, so such entries in the default list
    /// have no display name.
    /// </summary>
    public static string getLocaleDisplayName(string locale) {
        string name = null;
        if (locale.CompareTo("en") == 0) {
            name = "English";
        } else if (locale.CompareTo("zh-TW") == 0) {
            name = "繁體中文";
        } else if (locale.CompareTo("zh-CN") == 0) {
            name = "简体中文";
        }

        return name;
    }

    public bool isDefault() {
        return isDefault(locale);
    }
    /// <summary>
    /// True only for locales that are in the built-in locale array.
    /// </summary>
    public static bool isDefault(string locale) {
        string[] locales = Mgl.I18n.GetLocaleArray();
        return locales.Contains(locale);
    }

    public static string getDirPath() {
        return Application.persistentDataPath + "/i18n";
    }

    /// <summary>
    /// A zh-TW file, for example, goes to the persistent data path plus "/i18n/zh-TW.json".
    /// </summary>
    public static string getFilePath(string locale) {
        return getDirPath() + "/" + locale + ".json";
    }

    /// <summary>
    /// Creates the i18n folder when it does not exist yet, then writes the content to the locale's
    /// file.
    /// </summary>
    public static void createLanguageFile(string locale, string content) {
        string dirPath = getDirPath();
        DirectoryInfo dir = new DirectoryInfo(dirPath);
        if (dir != null)
        {
            if (!dir.Exists)
            {
                dir.Create();
            }
        }

        string filePath = getFilePath(locale);
        MyUtils.writeFile(filePath, content);
    }
}
