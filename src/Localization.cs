/*
 * Loads one text table per language, mapping integer ids to strings, from compressed protobuf
 * data, and serves lookups that fall back to the default language. Init runs first: it creates the
 * serializer that GetVersion and LoadLanguage use, records the bundled default data version, loads
 * English and Chinese into _localizationData and keeps the default table. LoadLanguage prefers a
 * cached file whose data version matches that bundled version, and otherwise uses the bundled
 * Resources asset. SetLanguage swaps the current table, re-localizes loaded game data and raises
 * OnUpdate. Get reads the current table, then the default one, then returns a missing-text marker.
 */
using UnityEngine.Events;
using System.Linq;

/// <summary>
/// version 2.1 update
/// 1. use protobuf for serializing data instead of unity's serializeable object,
/// to reduce file size & memory used to load data, also make no-need-to-init stuff like dictionary unnecessary
/// 2. name data asset differently, post-fix with languageCode to not only make 2 data files for ch/en,
/// but also a posibility to have multiple language at one time, one for current, and one for default
/// 3. save data in temp, for easier update
/// </summary>
public static class Localization
{
    /// <summary>
    /// Raised at the end of each SetLanguage call that finds its table, so listeners such as
    /// Localize components can re-read their text.
    /// </summary>
    public static UnityEvent OnUpdate = new UnityEvent();

    public const string CHINESE = "zh";
    public const string ENGLISH = "en";
    public const string DEFAULT = CHINESE;

    /// <summary>Ids of texts that the code names.</summary>
    public static class Key
    {
        public const int LOGBOOK_CLOSE = 20000;
    }

    private static Localizations.LocalizationData texts;
    private static Localizations.LocalizationData textsDefault;

    /// <summary>
    /// Null until Init sets it to DEFAULT. SetLanguage changes it only after assigning texts, so a
    /// non-default code means texts is set.
    /// </summary>
    private static string _currentCode = null;

    public static System.Collections.Generic.Dictionary<string, int> languages = new System.Collections.Generic.Dictionary<string, int>()
    {
        {ENGLISH, 197},
        {CHINESE, 682}
    };
    
    /// <summary>
    /// Tables keyed by language code and filled by LoadLanguages. A value is null when neither the
    /// cache nor the bundled asset gave usable data.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, Localizations.LocalizationData> _localizationData =
            new System.Collections.Generic.Dictionary<string, Localizations.LocalizationData>();


    /// <summary>
    /// Data version of the bundled default-language asset. A cached file is used only when its
    /// DataVersion equals this value.
    /// </summary>
    public static string currentVersion = null;

    public static string currentCode
    {
        get
        {
            return _currentCode;
        }
    }

    /// <summary>
    /// Prefers the current table, then the default one, and reports 0 when neither is loaded.
    /// </summary>
    public static int revision
    {
        get
        {
            if (texts != null)
                return texts.Revision;
            else if (textsDefault != null)
                return textsDefault.Revision;
            return 0;
        }
    }

    /// <summary>
    /// Uses the same fallback order as revision, and gives null when no table is loaded.
    /// </summary>
    public static string versionData
    {
        get
        {
            if (texts != null)
                return texts.DataVersion;
            else if (textsDefault != null)
                return textsDefault.DataVersion;
            else
                return null;
        }
    }


    public static string GetLocale()
    {
        string result = null;

        switch (UnityEngine.Application.systemLanguage)
        {
            default:
                result = CHINESE;
                break;
        }
        result = CHINESE;
        return result;
    }

    public static void Init()
    {
        // Returns early once the default table is set, so repeated calls from Get cost nothing. If
        // loading failed, textsDefault stays null and the next Get runs the whole setup again.
        if (textsDefault != null)
            return;

        serializer = new LocalizationUpdateSerializer();
        // When a type name in the data cannot be resolved, this retries with only its first two
        // comma-separated parts, the type and assembly names. For example, "A.B, Asm,
        // Culture=neutral" becomes "A.B, Asm".
        serializer.DynamicTypeFormatting += (sender, args) =>
        {
            if (args.Type == null)
            {
                string[] parts = args.FormattedName.Split(new string[] { ", " }, System.StringSplitOptions.None);
                args.Type = System.Type.GetType(parts[0] + ", " + parts[1]);
            }
        };

        // The version must be read before LoadLanguages, because LoadLanguage compares each cached
        // file's DataVersion with currentVersion.
        _currentCode = DEFAULT;
        currentVersion = GetVersion();
        LoadLanguages();
        // The default table is null when loading failed, and textsDefault then stays null.
        Localizations.LocalizationData t = GetLanguage(DEFAULT);
        if (t == null)
        {
            return;
        }

        textsDefault = t;
    }

    /// <summary>
    /// Get version from the bundled resource data, not from the cached update file
    /// </summary>
    /// <returns></returns>
    public static string GetVersion()
    {
        string result = null;
        // Reads the bundled asset, never the cache. A missing asset, a failed decompression or a
        // serializer not yet created by Init all end in the catch and give null.
        try
        {
            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(string.Format("localization/lang_{0}", DEFAULT));

            byte[] decompressedBytes = CLZF2.Decompress(textAsset.bytes);

            if (decompressedBytes == null)
                return result;

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(decompressedBytes))
            {
                var data = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;
                
                result = data.DataVersion;
            };
        }
        catch (System.Exception)
        {
            result = null;
        }
        return result;
    }

    private static void LoadLanguages()
    {
        _localizationData[ENGLISH] = LoadLanguage(ENGLISH);
        _localizationData[CHINESE] = LoadLanguage(CHINESE);
    }

    private static Localizations.LocalizationData GetLanguage(string CODE)
    {
        Localizations.LocalizationData result = null;
        _localizationData.TryGetValue(CODE, out result);
        return result;
    }

    private static Localizations.LocalizationData LoadLanguage(string CODE)
    {
        bool useLocalData = true;

        Localizations.LocalizationData result = null;

        // Cached copy of this language, for example lang_en.bytes in the temporary cache folder.
        // It is tried first and deleted when it is unreadable, empty or from another data version.
        string fileName = string.Format("{0}/lang_{1}.bytes", UnityEngine.Application.temporaryCachePath, CODE);
        
        if (useLocalData)
        {
            try
            {
                byte[] decompressedBytes = null;

                if (System.IO.File.Exists(fileName))
                {
                    decompressedBytes = System.IO.File.ReadAllBytes(fileName);

                    if (decompressedBytes == null)
                    {
                        UnityEngine.Debug.LogError("Cannot load updated Language: " + CODE + ". Deleting file...");
                        System.IO.File.Delete(fileName);
                    }
                    else
                    {
                        decompressedBytes = CLZF2.Decompress(decompressedBytes);
                        using (System.IO.MemoryStream stream = new System.IO.MemoryStream(decompressedBytes))
                        {
                            result = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;

                            // A cached file counts only if it has entries and its DataVersion
                            // matches the bundled one. Otherwise it is deleted and loading falls
                            // through to the bundled asset below.
                            if (result.Entries == null || result.Entries.Count == 0 || result.DataVersion != currentVersion)
                            {
                                result = null;
                                UnityEngine.Debug.LogWarning("Error: Updated language is empty/old. Deleting file...");
                                System.IO.File.Delete(fileName);
                            }
                            else
                            {
                                return result;
                            }
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception while reading the cache also deletes the file and falls through to
                // the bundled asset.
                UnityEngine.Debug.LogWarning("Error loading updated language: " + e.StackTrace);
                System.IO.File.Delete(fileName);                
            }
        }

        // Bundled fallback loaded from Resources at localization/lang_{code}. Every exception is
        // logged and turned into a null result instead of propagating.
        try
        {
            UnityEngine.TextAsset textAsset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(string.Format("localization/lang_{0}", CODE));

            byte[] decompressedBytes = CLZF2.Decompress(textAsset.bytes);

            if (decompressedBytes == null)
            {
                UnityEngine.Debug.LogError("Cannot load Language: " + CODE);
                return null;
            }

            using (System.IO.MemoryStream stream = new System.IO.MemoryStream(decompressedBytes))
            {
                result = serializer.Deserialize(stream, null, typeof(Localizations.LocalizationData)) as Localizations.LocalizationData;

                // An empty bundled table also yields null, so GetLanguage treats it like a missing
                // language.
                if (result.Entries == null || result.Entries.Count == 0)
                {
                    result = null;
                }
            };

        }
        catch (ProtoBuf.ProtoException ex)
        {
            UnityEngine.Debug.LogException(ex);
            result = null;
        }
        catch (System.IO.EndOfStreamException ex)
        {
            UnityEngine.Debug.LogException(ex);
            result = null;
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogException(ex);
            result = null;
        }
        return result;
    }



    private static string ValidateCode(string CODE)
    {
        string result = DEFAULT;
        var keys = languages.Keys.ToList();
        result = !string.IsNullOrEmpty(CODE) && keys.Contains(CODE) ? CODE : result;

        result = DEFAULT;
        return result;
    }

    public static void SetLanguage(string CODE, bool FORCE_RELOAD = false)
    {

        // Skips work when the code is already current, unless FORCE_RELOAD is set. The check uses
        // the code as passed, before ValidateCode runs.
        if (!FORCE_RELOAD && _currentCode == CODE)
            return;

        CODE = ValidateCode(CODE);

        UnityEngine.Debug.Log("loading language " + CODE);
        // A null table leaves the current language, texts and listeners unchanged.
        Localizations.LocalizationData t = GetLanguage(CODE);
        if (t == null)
        {
            return;
        }

        texts = t;

        _currentCode = CODE;

        // Clearing textsDefault makes the next Get(int) call run Init again. That rebuilds the
        // serializer, reloads every language from cache or bundle, and resets the current code to
        // DEFAULT.
        if (FORCE_RELOAD && CODE == DEFAULT)
            textsDefault = null;

        // error on sprite atlas, as localization data load too early
        if (DriftwoodIsland.Data.Collection.IsGameDataLoaded)
        {
            DriftwoodIsland.Data.Collection.Factory.Localize(DriftwoodIsland.Data.Collection.GameData);

            if (DriftwoodIsland.Game.IsReady) DriftwoodIsland.Game.Instance.Refresh();
        }


        OnUpdate.Invoke(); // for real time update other stuff, like quest status report
    }

    /// <summary>
    /// Index 0 holds the default-language text and index 1 the English text, the order
    /// GetFromStored reads them back in.
    /// </summary>
    public static System.Collections.Generic.List<string> GetAll(int KEY)
    {
        return new System.Collections.Generic.List<string>() { Get(KEY, DEFAULT), Get(KEY, ENGLISH) };
    }

    /// <summary>
    /// Requires exactly two stored strings and picks one by the current code. It returns the
    /// fallback for a null list, any other count, or a code other than the two known ones.
    /// </summary>
    public static string GetFromStored(System.Collections.Generic.List<string> stored, string fallback)
    {
        if (stored == null || stored.Count != 2)
            return fallback;

        if (Localization.currentCode == DEFAULT)
            return stored[0];
        else if (Localization.currentCode == ENGLISH)
            return stored[1];

        // unknown language code
        return fallback;
    }

    /// <summary>
    /// Looks up only the named language's table, with no fallback to the default table. A missing
    /// id gives the missing-text marker.
    /// </summary>
    public static string Get(int KEY, string code)
    {
        Localizations.LocalizationData t = GetLanguage(code);
        string result = null;
        if (!t.Entries.TryGetValue(KEY, out result))
        {
            return string.Format("文本缺失 {0}", KEY.ToString());  // last fallback.
        }
        return result;
    }

    public static string Get(int KEY)
    {
        if (textsDefault == null)
            Init();

        // The current table is consulted only when a non-default language is set. An id that is
        // missing there, or maps to an empty string, falls through to the default table. Example:
        // with English current and id 20000 absent from the English table, the Chinese default
        // text is returned.
        if (_currentCode != DEFAULT && texts.Entries.ContainsKey(KEY))
        {
            string text = texts.Entries[KEY];

            // found in current, and is not empty
            if (!string.IsNullOrEmpty(text))
                return text;
        }

        // When the default table lacks the id too, the result is the marker text followed by a
        // space and the id, for example the marker plus " 42" for id 42.
        if (!textsDefault.Entries.ContainsKey(KEY))
        {
            return string.Format("文本缺失 {0}", KEY.ToString());  // last fallback.
        }

        return textsDefault.Entries[KEY];
    }


    static ProtoBuf.Meta.TypeFormatEventHandler tp;

    private static LocalizationUpdateSerializer serializer;

}
