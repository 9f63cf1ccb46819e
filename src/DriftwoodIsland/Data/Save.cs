/*
 * Stores and restores game state as protobuf files, keeping the newest valid saves and a fallback
 * checkpoint. SaveLoadConfig decides the folders, and SaveLoadUtil builds paths and reads the save
 * number from names like sg_N.pb. SaveLoad writes each save to a temporary file, reads it back and
 * checks it before copying it to its real name. When there are more than KeepMax saves, it deletes
 * the lowest-ranked ones. Loading tries the saves newest first and the checkpoint last. The first
 * valid file becomes the one copied to the checkpoint on the next save. A static lock serializes
 * all use of the shared serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ProtoBuf;
using ProtoBuf.Meta;
using Ionic.Zlib;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace DriftwoodIsland.Data
{
    /// <summary>
    /// Holds the save settings and builds the folder paths; a SaveLoad instance reads it only after
    /// Init has been called with it.
    /// </summary>
    public class SaveLoadConfig
    {
        public const string LAST_GOOD_KNOWN_FOLDER_NAME = "last";
        public const string LAST_GOOD_KNOWN_FILE_NAME = "checkpoint.pb";

        public const string COOKBOOK_FOLDER_NAME = "cookbook";
        public const string COOKBOOK_FILE_NAME = "cookbook.pb";
        public const string COOKBOOK_VERSION_NAME = "version.pb";

        /// <summary>
        /// Upper bound on the number of save files kept when UseAutoDelete is on; SaveGame deletes
        /// the lowest-ranked files until the count is at or below it.
        /// </summary>
        private int _keepMax = 7;
        private bool _useAutoSave = true;
        private bool _useAutoDelete = true;

        private string _folder;
        private string _prefix;
        private string _defaultPath;
        /// <summary>
        /// Captured once from Application.persistentDataPath at construction, so it is fixed for
        /// the life of this config.
        /// </summary>
        private string _persistantPath;

        /// <summary>
        /// Rebuilt on every read of LastGoodSavePath; it only caches the most recent result.
        /// </summary>
        private string _lastGoodSavePath;
        private string _lastGoodLoadPath;

        private string _userId;

        public SaveLoadConfig()
        {
            _persistantPath = Application.persistentDataPath;
            _defaultPath = null;
        }

        public int KeepMax
        {
            get
            {
                return _keepMax;
            }

            set
            {
                _keepMax = value;
            }
        }

        public bool UseAutoSave
        {
            get
            {
                return _useAutoSave;
            }

            set
            {
                _useAutoSave = value;
            }
        }

        public bool UseAutoDelete
        {
            get
            {
                return _useAutoDelete;
            }

            set
            {
                _useAutoDelete = value;
            }
        }

        public string Folder
        {
            get
            {
                return _folder;
            }

            set
            {
                _folder = value;
            }
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }

            set
            {
                _prefix = value;
            }
        }

        /// <summary>
        /// Resolved lazily and cached: an empty value goes through GetInternalPath, and if that
        /// yields null the persistent data path is used, so the getter never returns null or empty.
        /// </summary>
        public string DefaultPath
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultPath))
                {
                    // _defaultPath is empty here, so GetInternalPath always takes its
                    // platform-query branch rather than echoing the value back.
                    _defaultPath = SaveLoadUtil.GetInternalPath(_defaultPath) ?? _persistantPath;
                }

                return _defaultPath;
            }
            set
            {
                _defaultPath = value;
            }
        }

        public string PersistantPath { get { return _persistantPath; } }

        /// <summary>
        /// Reading this has a side effect: it creates DefaultPath/Prefix/last if missing, then
        /// returns DefaultPath/Prefix/last/checkpoint.pb.
        /// </summary>
        public string LastGoodSavePath
        {
            get
            {
                var dir = SaveLoadUtil.GetPath(DefaultPath, Prefix, LAST_GOOD_KNOWN_FOLDER_NAME);
                Directory.CreateDirectory(dir);

                _lastGoodSavePath = SaveLoadUtil.GetPath(dir, LAST_GOOD_KNOWN_FILE_NAME);

                return _lastGoodSavePath;
            }
        }

        /// <summary>
        /// Path of the file the last successful LoadGame used; SaveLastGoodKnown copies it to the
        /// checkpoint and then clears it.
        /// </summary>
        public string LastGoodLoadPath
        {
            get
            {
                return _lastGoodLoadPath;
            }

            set
            {
                _lastGoodLoadPath = value;
            }
        }

        public string UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                _userId = value;
            }
        }
    }

    public static class SaveLoadUtil
    {
        /// <summary>
        /// Captures the digits of a file ending in sg_&lt;digits&gt;.pb, for example 12 from
        /// .../sg_12.pb.
        /// </summary>
        private static Regex saveGameRegex = new Regex (@"^.+sg_(\d+)\.pb$", RegexOptions.Compiled);
        /// <summary>
        /// Built with the platform separator inside a character class, so group 1 is the text after
        /// the last separator up to the trailing pb part, for example sg_3 from /a/b/sg_3.pb.
        /// </summary>
        private static Regex nameRegex = new Regex (string.Format (@"(?:^.+)(?:[\{0}])(.+)(?:.pb$)", Path.DirectorySeparatorChar));

        /// <summary>
        /// Each group is parsed in turn and the last parse wins. For .../sg_12.pb, group 0 (the
        /// whole path) fails and leaves 0, then group 1 gives 12. A non-matching path leaves every
        /// group empty, so the result is 0.
        /// </summary>
        public static int GetIndexFromPath (string path)
        {
            var match = saveGameRegex.Match (path);
            int result = 0;

            foreach (Group group in match.Groups) {
                Int32.TryParse (group.Value, out result);
            }

            return result;
        }

        /// <summary>
        /// Returns null when the path does not match, for example when it contains no directory
        /// separator.
        /// </summary>
        public static string GetNameFromPath (string path)
        {
            var match = nameRegex.Match (path);

            return match.Success ? match.Groups [1].ToString () : null;
        }

        /// <summary>
        /// Joins the segments with Path.Combine left to right. At least one segment is required,
        /// because an empty array throws on paths[0].
        /// </summary>
        public static string GetPath (params string[] paths)
        {
            var result = paths [0];

            for (int i = 1; i < paths.Length; i++) {
                result = Path.Combine (result, paths [i]);
            }

            return result;
        }

        /// <summary>
        /// A non-empty argument is returned unchanged. Otherwise the Android activity's files
        /// directory is queried through JNI and its absolute path is returned.
        /// </summary>
        public static string GetInternalPath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                return path;
            }
            else
            {
                try
                {
                    var context = AndroidJNI.FindClass("android/content/ContextWrapper");
                    var get_files_dir_method = AndroidJNIHelper.GetMethodID(context, "getFilesDir", "()Ljava/io/File;");

                    using (var context_wrapper_object = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
                    {
                        using (var current_activity = context_wrapper_object.GetStatic<AndroidJavaObject>("currentActivity"))
                        {
                            var j_file_object = AndroidJNI.CallObjectMethod(current_activity.GetRawObject(), get_files_dir_method, new jvalue[] { });

                            var file_class = AndroidJNI.FindClass("java/io/File");
                            var get_absolute_path_method = AndroidJNIHelper.GetMethodID(file_class, "getAbsolutePath", "()Ljava/lang/String;");
                            path = AndroidJNI.CallStringMethod(j_file_object, get_absolute_path_method, new jvalue[] { });
                            if (path != null)
                            {
                                Debug.Log("Got internal path: " + path);
                            }
                        }
                    }
                }
                catch { }

                // Any failure in the JNI calls above is swallowed, and an empty result is
                // normalized here, so callers only ever see a real path or null.
                if (string.IsNullOrEmpty(path))
                    path = null;

                return path;
            }
        }
    }

    public class SaveLoad
    {
        /// <summary>
        /// Static, so one lock is shared by every SaveLoad instance around serialize, deserialize
        /// and clone calls.
        /// </summary>
        private static readonly object serializerLock = new object();

        const int COMPRESSION_COUNT = 2;
        private SaveLoadConfig _config;
        private DriftwoodIslandSerializer _serializer;

        /// <summary>
        /// Last failure message and stack, overwritten by whichever operation fails next.
        /// Successful operations generally leave them as they were.
        /// </summary>
        public String errorMessage;
        public String errorStack;

        /// <summary>
        /// Highest save number known, starting at -1 so that the first generated name is sg_0.pb;
        /// FindSaveGames raises it to the largest index found on disk.
        /// </summary>
        private int increment = -1;

        public string internalPath = string.Empty;
        public string persistantPath = string.Empty;

        public SaveLoad()
        {
            _serializer = new DriftwoodIslandSerializer();
            // Lets the serializer recover types whose stored names no longer resolve, by retrying
            // with a shortened name.
            _serializer.DynamicTypeFormatting += new TypeFormatEventHandler(DynamicTypeHandler);
        }

        public string UserID
        {
            get { return PlayerPrefs.GetString("KEY_USERID"); }
            set { PlayerPrefs.SetString("KEY_USERID", value); }
        }

        public int Increment { get { return increment; } }
        public SaveLoadConfig Config { get { return _config; } }
        public DriftwoodIslandSerializer Serializer
        {
            get
            {
                lock (serializerLock)
                {
                    return _serializer;
                }
            }
        }

        /// <summary>
        /// Keeps only the first two comma-separated parts, the type and assembly names, and drops
        /// the rest. For example, "Ns.Foo, Asm, Version=..., Culture=neutral" becomes "Ns.Foo,
        /// Asm". A name without ", " throws on splitString[1].
        /// </summary>
        public void DynamicTypeHandler(object sender, TypeFormatEventArgs args)
        {
            if (args.Type == null)
            {
                var splitString = args.FormattedName.Split(new string[] { ", " }, StringSplitOptions.None);
                var t = Type.GetType(splitString[0] + ", " + splitString[1]);

                args.Type = t;
            }	
        }

        /// <summary>
        /// Must be called before any other member that reads _config; until then those members
        /// throw on the null config.
        /// </summary>
        public void Init(SaveLoadConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Rescans both save folders on every read.
        /// </summary>
        public bool HasSaveGames { get { return FindSaveGames.Count > 0; } }
        public bool HasCookBook { get { return File.Exists(SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_FILE_NAME)); } }
        public bool HasCookBookVersion { get { return File.Exists(SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME)); } }

        /// <summary>
        /// Only a null or empty name consumes a number. For example, with increment at 4 after a
        /// scan, the generated name is sg_5.pb; a given name such as random.tmp is used unchanged.
        /// </summary>
        public string GetSaveGamePath(string name)
        {
            // If no name is specified we generate one.
            if (string.IsNullOrEmpty(name))
            {
                increment++;
                name = string.Format("sg_{0}.pb", increment);
            }

            var path = SaveLoadUtil.GetPath(_config.DefaultPath, _config.Prefix, _config.Folder, name);

            return path;
        }

        /// <summary>
        /// Collects every top-level .pb file from the custom folder, when it differs from the
        /// persistent one, and from the persistent folder. It sorts them best first and updates
        /// increment as a side effect, so each read hits the disk again.
        /// </summary>
        public List<string> FindSaveGames
        {
            get
            {
                string defaultPath = _config.DefaultPath;
                string persistantPath = _config.PersistantPath;

                var saveGames = new List<string>();
                string dir = null;

                // PersistantPath and custom path have different values
                if (!string.IsNullOrEmpty(defaultPath) && defaultPath != persistantPath)
                {
                    dir = SaveLoadUtil.GetPath(defaultPath, _config.Prefix, _config.Folder);

                    if (Directory.Exists(dir))
                    {
                        saveGames.AddRange(new List<string>(Directory.GetFiles(dir, "*.pb", SearchOption.TopDirectoryOnly)));
                    }
                }

                dir = SaveLoadUtil.GetPath(persistantPath, _config.Prefix, _config.Folder);

                if (Directory.Exists(dir))
                {
                    saveGames.AddRange(new List<string>(Directory.GetFiles(dir, "*.pb", SearchOption.TopDirectoryOnly)));
                }

                if (saveGames.Count > 0)
                {
                    // Sorted by save number descending, then by last write time descending. Files
                    // without an sg_N name rank as 0, tying with sg_0.pb and falling behind every
                    // higher number.
                    saveGames =
                        saveGames
                        .OrderByDescending(x =>
                        {
                            var i = SaveLoadUtil.GetIndexFromPath(x);

                            // This runs while ToList enumerates the keys, which is how increment
                            // learns the largest number on disk.
                            if(increment < i)
                            {
                                increment = i;
                            }

                            return i;
                        }).ThenByDescending(File.GetLastWriteTimeUtc).ToList();
                }

                return saveGames;
            }
        }

        /// <summary>
        /// Copies the file that last loaded successfully to the checkpoint. It skips the copy when
        /// there is no such file, when the file is the checkpoint itself, or when it is missing.
        /// Clearing the path after the copy makes it happen at most once per successful load.
        /// </summary>
        public void SaveLastGoodKnown()
        {
            if (string.IsNullOrEmpty(_config.LastGoodLoadPath))
                return;

            if (_config.LastGoodLoadPath == _config.LastGoodSavePath)
                return;

            if (!File.Exists(_config.LastGoodLoadPath))
                return;

            try
            {
                File.Copy(_config.LastGoodLoadPath, _config.LastGoodSavePath, true);
                // When the copy throws, this line is not reached, so the path stays set and the
                // next save tries again.
                _config.LastGoodLoadPath = null;
            }
            catch
            {}
        }

        /// <summary>
        /// Null or empty data is ignored. The bytes are written to a temporary file and read back
        /// with Load, then checked with IsGameDataValid. Only data that passes is copied to its
        /// final name, so an unreadable save never replaces the save list.
        /// </summary>
        public void SaveGame(byte[] byteData, string name = null)
        {
            if (byteData == null || byteData.Length == 0)
                return;

            // The previously loaded file is preserved as the checkpoint before this save can push
            // older files out through auto-delete.
            SaveLastGoodKnown();

            var path = SaveLoadUtil.GetPath(_config.DefaultPath, _config.Prefix, _config.Folder);
            Directory.CreateDirectory(path);

            // The temporary name does not end in .pb, so FindSaveGames never lists it.
            var tempPath = GetSaveGamePath("random.tmp");

            try
            {
                File.WriteAllBytes(tempPath, byteData);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                errorStack = e.StackTrace;

                Debug.LogException(e);
                return;
            }

            bool isDataValid = false;

            try
            {
                // Load catches serializer errors itself and returns null, so the catch below
                // mainly sees file-open failures.
                var gd = Load<GameData>(tempPath);
                isDataValid = IsGameDataValid(gd);
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                errorStack = e.StackTrace;

                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }

                return;
            }

            if(isDataValid)
            {
                var gameSavePath = GetSaveGamePath(name);
                File.Copy(tempPath, gameSavePath, true);

                if (File.Exists(gameSavePath))
                {
                    if (File.Exists(tempPath))
                    {
                        File.Delete(tempPath);
                    }
                }
                else
                {
                    return;
                }
                // Each pass rescans and deletes the last-ranked file, which has the lowest number.
                // For example, with KeepMax 7 and eight saves numbered 0 to 7, sg_0.pb is removed.
                while (_config.UseAutoDelete && FindSaveGames.Count > _config.KeepMax)
                {
                    File.Delete(FindSaveGames.Last());
                }
            }
        }

        /// <summary>
        /// Goes through Save, so the version file is replaced only after serialization succeeds.
        /// </summary>
        public void SaveCookBookVersion(CookBookVersion data)
        {
            var path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME);
            Directory.CreateDirectory(path);

            Save(data, SaveLoadUtil.GetPath(path, SaveLoadConfig.COOKBOOK_VERSION_NAME));
        }

        public CookBook DeserializeCookBook(byte[] bytes)
        {
            return FromByteArray<CookBook>(bytes);
        }

        public CookBookVersion DeserializeCookBookVersion(byte[] bytes)
        {
            return FromByteArray<CookBookVersion>(bytes);
        }

        public byte[] GameDataToByteArray(GameData gameData)
        {
            // The clone absorbs the changes BeforeSerialize makes, so the instance passed in is
            // not handed to it; a failed clone returns null.
            var cloned = DeepClone(gameData);

            if (cloned == null)
                return null;

            //Removing unnecessary objects before serializing
            Collection.Factory.BeforeSerialize(cloned);

            return ToByteArray(cloned);
        }

        /// <summary>
        /// Returns null when deserialization fails or the data breaks any IsGameDataValid rule;
        /// errorMessage then holds the reason.
        /// </summary>
        public GameData GameDataFromByteArray(byte[] byteArray)
        {
            var loaded = FromByteArray<GameData>(byteArray);

            if (!IsGameDataValid(loaded))
            {
                loaded = null;
            }

            return loaded;
        }

        /// <summary>
        /// Rejects null data and missing or empty Objects. It also rejects Triggers present without
        /// Wants; errorStack is reset on every call.
        /// </summary>
        public bool IsCookBookValid(CookBook data)
        {
            errorStack = null;

            if (data == null)
            {
                errorMessage = "Data is null";
                return false;
            }

            if (data.Objects == null)
            {
                errorMessage = "There are no objects in the game!";
                return false;
            }

            if (data.Objects.Count == 0)
            {
                errorMessage = "Object count is null!";
                return false;
            }

            if (data.Wants == null && data.Triggers != null)
            {
                errorMessage = "Object count is null!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Requires a non-empty Objects map with no null keys or values, and a non-empty Groups map
        /// whose entries each hold at least one item with no null items. WantAmounts must also be
        /// non-null. The first failed rule sets errorMessage; success leaves errorMessage as it
        /// was.
        /// </summary>
        public bool IsGameDataValid(GameData data)
        {
            errorStack = null;

            if (data == null)
            {
                errorMessage = "Data is null";
                return false;
            }

            if (data.Objects == null || data.Objects.Count == 0)
            {
                errorMessage = "There are no objects in the game!";
                return false;
            }

            foreach (var obj in data.Objects)
            {
                if (obj.Value == null || obj.Key == null)
                {
                    errorMessage = "Some object is null";
                    return false;
                }
            }

            if (data.Groups == null || data.Groups.Count == 0)
            {
                errorMessage = "No groups in the game!";
                return false;
            }

            foreach (var group in data.Groups)
            {
                if (group.Key == null || group.Value == null || group.Value.Count == 0)
                {
                    errorMessage = "No group";
                    return false;
                }

                foreach (var obj in group.Value)
                {
                    if (obj == null)
                    {
                        errorMessage = "no object in group";
                        return false;
                    }
                }
            }

            if (data.WantAmounts == null)
            {
                errorMessage = "Wants are null!";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null for a missing file, a serializer failure or invalid data. File.Open sits
        /// outside the try, so errors opening an existing file propagate to the caller.
        /// </summary>
        public GameData LoadGame(string path)
        {
            GameData obj = null;

            lock (serializerLock)
            {
                if (File.Exists(path))
                {
                    using (FileStream fs = File.Open(path, FileMode.Open))
                    {
                        try
                        {
                            obj = (GameData)_serializer.Deserialize(fs, null, typeof(GameData));

                            if (!IsGameDataValid(obj))
                            {
                                obj = null;
                            }
                        }
                        catch (Exception e)
                        {
                            errorMessage = e.Message;
                            errorStack = e.StackTrace;
                            obj = null;
                        }
                    }
                }
                else
                {
                    obj = null;
                }
            }

            return obj;
        }

        /// <summary>
        /// Tries every save newest first, with the checkpoint appended last as a fallback. It
        /// returns the first valid result, or null when the list is empty or every file fails.
        /// </summary>
        public GameData LoadGame()
        {
            GameData activeData = null;

            var savedDataList = FindSaveGames.ToList();

            if(File.Exists(_config.LastGoodSavePath))
            {
                savedDataList.Add(_config.LastGoodSavePath);
            }

            if (savedDataList.Count == 0)
            {
                return null;
            }

            // LoadGame(path) already returns null for invalid data, so activeData stays null
            // unless some file passes.
            while (savedDataList.Count > 0)
            {
                var path = savedDataList.First();
                activeData = LoadGame(path);
                savedDataList.RemoveAt(0);

                Debug.LogFormat("Trying to load game from: {0}", path);
                
                if (IsGameDataValid(activeData))
                {
                    // Logs the error from an earlier failed attempt once a later file loads, then
                    // clears it.
                    if(errorMessage != null)
                    {
                        Debug.Log(errorMessage);
                        errorMessage = null;
                    }

                    // Marks this file for SaveLastGoodKnown, which copies it to the checkpoint on
                    // the next SaveGame.
                    _config.LastGoodLoadPath = path;
                    break;
                }
            }

            return activeData;
        }

        public CookBookVersion LoadCookBookVersion()
        {
            var path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME);

            CookBookVersion data = null;

            try
            {
                // Load throws when the file is missing, because File.Open sits outside its try;
                // the catch turns that into null.
                data = Load<CookBookVersion>(path);
            }
            catch
            {
                data = null;
            }

            return data;
        }

        /// <summary>
        /// Deflates the bytes with zlib at best compression and encodes the result as Ascii85 text;
        /// Decode reverses both steps.
        /// </summary>
        public string Encode(byte[] data)
        {
            var outputStream = new MemoryStream();

            // leaveOpen is true, so closing the compressor flushes its final block without closing
            // outputStream, which is still read below.
            var compressor = new ZlibStream(outputStream, CompressionMode.Compress, CompressionLevel.BestCompression, true);
            compressor.Write(data, 0, data.Length);
            compressor.Flush();
            compressor.Close();

            var result = Ascii85.Encode(outputStream.ToArray());

            outputStream.Close();

            return result;
        }

        /// <summary>
        /// Feeds the Ascii85-decoded bytes into a decompressing zlib stream, which writes the
        /// inflated bytes into outputStream.
        /// </summary>
        public byte[] Decode(string compressedString)
        {
            byte[] data = Ascii85.Decode(compressedString);

            using (var outputStream = new MemoryStream())
            {
                var compressor = new ZlibStream(outputStream, CompressionMode.Decompress, true);
                compressor.Write(data, 0, data.Length);
                compressor.Flush();
                compressor.Close();

                data = outputStream.ToArray();

                outputStream.Close();
            }

            return data;
        }

        /// <summary>
        /// Returns null for null input and on serializer failure, with the exception recorded in
        /// errorMessage and errorStack.
        /// </summary>
        public byte[] ToByteArray<T>(T obj) where T : class
        {
            if (obj == null)
            {
                return null;
            }

            Byte[] result = null;

            lock (serializerLock)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    try
                    {
                        _serializer.Serialize(memoryStream, obj);
                        result = memoryStream.ToArray();
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        errorStack = e.StackTrace;
                        result = null;
                    }
                }
            }

            return result;
        }

        public T FromByteArray<T>(Byte[] data) where T : class
        {
            T result = null;

            lock (serializerLock)
            {
                // A null array throws here, outside the try, instead of returning null.
                using (MemoryStream memoryStream = new MemoryStream(data))
                {
                    try
                    {
                        memoryStream.Seek(0, SeekOrigin.Begin);
                        result = _serializer.Deserialize(memoryStream, null, typeof(T)) as T;
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        errorStack = e.StackTrace;
                        result = default(T);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Serializes to path plus .tmp and replaces the target only after a successful write, so a
        /// failed write leaves the existing file untouched.
        /// </summary>
        public void Save<T>(T obj, string path) where T : class
        {
            if (!Directory.Exists(Path.GetDirectoryName(path)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
            }

            var tempPath = path + ".tmp";
            bool serialized = false;

            lock (serializerLock)
            {
                using (Stream stream = File.Open(tempPath, FileMode.Create))
                {
                    try
                    {
                        _serializer.Serialize(stream, obj);
                        serialized = true;
                    }
                    catch (Exception e)
                    {
                        errorStack = e.StackTrace;
                        errorMessage = e.Message;
                        Debug.LogException(e);
                    }
                }

                // The old file is deleted first because File.Move does not overwrite an existing
                // target.
                if (serialized && File.Exists(tempPath))
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    File.Move(tempPath, path);
                }

                // Removes the temporary file left by a failed write.
                if (File.Exists(tempPath))
                {
                    File.Delete(tempPath);
                }
            }
        }

        /// <summary>
        /// Returns null and records the error when cloning throws.
        /// </summary>
        public T DeepClone<T>(T obj) where T : class
        {
            T result = null;

            lock (serializerLock)
            {
                try
                {
                    result = _serializer.DeepClone(obj) as T;
                }
                catch (Exception e)
                {
                    result = default(T);
                    errorMessage = e.Message;
                    errorStack = e.StackTrace;
                }
            }

            return result;
        }


        /// <summary>
        /// File.Open sits outside the try, so a missing or locked file throws to the caller; only
        /// serializer errors become a null result.
        /// </summary>
        public T Load<T>(string path) where T : class
        {
            T result = null;

            lock (serializerLock)
            {
                using (FileStream fs = File.Open(path, FileMode.Open))
                {
                    try
                    {
                        result = (T)_serializer.Deserialize(fs, null, typeof(T));
                    }
                    catch (Exception e)
                    {
                        result = null;
                        errorMessage = e.Message;
                        errorStack = e.StackTrace;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Deletes only the .pb files FindSaveGames lists in the save folders; the checkpoint and
        /// cookbook files are not listed there.
        /// </summary>
        public void RemoveAll()
        {
            var gameDataList = FindSaveGames;

            foreach (var file in gameDataList)
            {
                File.Delete(file);
            }
        }

        public void DeleteCookbook()
        {
            string path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_FILE_NAME);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteCookbookVersion()
        {
            string path = SaveLoadUtil.GetPath(_config.DefaultPath, SaveLoadConfig.COOKBOOK_FOLDER_NAME, SaveLoadConfig.COOKBOOK_VERSION_NAME);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteGame(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// A null or empty name moves the file to the next generated sg_N.pb name. File.Move throws
        /// if the target already exists.
        /// </summary>
        public void RenameGame(string path, string name)
        {
            File.Move(path, GetSaveGamePath(name));
        }
    }
}
