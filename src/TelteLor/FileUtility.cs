/*
 * Reads and writes JSON files for this mod through the SMAPI data helper, and pulls in JSON data
 * and translation files that other mod folders supply for it. Setup must run first, because every
 * other method dereferences the stored helper. The helper only reads paths relative to this mod's
 * own folder. So files found in sibling folders are first copied into External or External_i18n
 * under this mod, and then read back from there. Failures while reading a single file are logged
 * and skipped, so one bad file does not stop the rest from loading.
 */
using System.IO;
using System.Collections.Generic;
using StardewModdingAPI;
using System;

namespace TelteLor
{
    public static class FileUtility
    {
        /// <summary>
        /// Assigned once by Setup; until then every method here throws a NullReferenceException
        /// when it reaches this field.
        /// </summary>
        private static IModHelper _helper;

        public static void Setup(IModHelper helper)
        {
            _helper = helper;
        }

        /// <summary>
        /// Returns an empty list when the folder is missing. Files are visited in
        /// Directory.GetFiles order, which is not sorted, so callers should not rely on the order
        /// of the result.
        /// </summary>
        public static List<T> LoadJsonFiles<T>(string folder) where T : class
        {
            var path = Path.Combine(_helper.DirectoryPath, folder);
            var result = new List<T>();
            if (!Directory.Exists(path))
            {
                return result;
            }

            foreach (var file in Directory.GetFiles(path))
            {
                try
                {
                    // The comparison is case-sensitive, so "data.JSON" is skipped while
                    // "data.json" is read.
                    if (Path.GetExtension(file) == ".json")
                    {
                        var fileName = Path.GetFileName(file);
                        // The path passed here is relative (folder plus file name) because the
                        // data helper resolves it against the mod folder; the absolute path from
                        // GetFiles is only used for the scan.
                        var json = _helper.Data.ReadJsonFile<T>(Path.Combine(folder, fileName));
                        if (json != null)
                        {
                            result.Add(json);
                            Debug.Log($"{fileName} loaded successfully.");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            return result;
        }

        /// <summary>
        /// The folder is created outside the try block, so an IO error there reaches the caller,
        /// while errors while writing are only logged. An existing file is left untouched unless
        /// _override is true.
        /// </summary>
        public static void SaveToJson<T>(T obj, string folder, string fileName, bool _override = false) where T : class
        {

            var path = Path.Combine(folder, fileName);
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, folder)))
            {
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, folder));
            }
            // Any other extension is replaced rather than appended: "save.txt" becomes
            // "save.json", and "save" also becomes "save.json".
            if (Path.GetExtension(path) != ".json")
            {
                path = Path.ChangeExtension(path, ".json");
            }
            try
            {
                var fullPath = Path.Combine(_helper.DirectoryPath, path);
                if (File.Exists(fullPath))
                {
                    // With _override false and the file present, nothing is written and nothing is
                    // logged.
                    if (_override)
                    {
                        File.Delete(fullPath);
                        _helper.Data.WriteJsonFile<T>(path, obj);
                    }
                }
                else
                {
                    _helper.Data.WriteJsonFile<T>(path, obj);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public static List<T> LoadOtherModsData<T>(string folder) where T : class
        {
            // Create External Fold
            var modName = Path.GetFileName(_helper.DirectoryPath);
            // External must exist before File.Copy below, which does not create missing
            // directories.
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, "External")))
            {
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, "External"));
            }

            var result = new List<T>();
            // The parent of this mod's folder; every directory in it except this mod's own is
            // treated as a possible source.
            var other = Path.GetFullPath(Path.Combine(_helper.DirectoryPath, ".."));
            foreach (var path in Directory.GetDirectories(other))
            {
                var otherModName = Path.GetFileName(path);
                // Skips this mod's own folder, which is also a child of the parent directory.
                if (otherModName == modName) continue;

                // check external file
                var external = Path.Combine(path, modName);
                if (Directory.Exists(external))
                {
                    var customize = Path.Combine(external, folder);
                    if (Directory.Exists(customize))
                    {
                        foreach (var file in Directory.GetFiles(customize))
                        {
                            // Only files whose extension is exactly ".json" are read here; any
                            // other file is ignored without a log entry.
                            if (Path.GetExtension(file) != ".json") continue;

                            var fileName = Path.GetFileName(file);
                            try
                            {
                                // Prefixing the source folder name and the data folder keeps
                                // copies apart. For example, sibling "Foo", folder "Events" and
                                // file "a.json" give "Foo.Events.a.json", which cannot collide
                                // with the same file name from another mod.
                                var _fileName = $"{otherModName}.{folder}.{fileName}";

                                var destination = Path.Combine(_helper.DirectoryPath, "External", _fileName);

                                // File.Copy without an overwrite flag throws if the target exists,
                                // so the stale copy from an earlier load is deleted first.
                                if (File.Exists(destination))
                                {
                                    File.Delete(destination);
                                }
                                File.Copy(file, destination);

                                // A null result means the file did not deserialize to T; it is
                                // reported as a format error instead of being added.
                                var json = _helper.Data.ReadJsonFile<T>($"External/{_fileName}");
                                if (json != null)
                                {
                                    result.Add(json);

                                    Debug.Log($"{otherModName}/{modName}/{folder}/{fileName} loaded successfully.");
                                }
                                else
                                {
                                    Debug.LogWarring($"{otherModName}/{modName}/{folder}/{fileName} format error.");
                                }
                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Merges the translation file for one language from every sibling folder that holds a
        /// subfolder named after this mod with an i18n directory. Keys are merged into one
        /// dictionary, and where two sources share a key, the one visited later wins.
        /// </summary>
        public static Dictionary<string, string> LoadOtherModI18n(string language)
        {
            // "en" maps to "default" so the file read is default.json; other codes are used
            // directly, for example "fr" reads fr.json.
            if (language == "en") language = "default";
            var modName = Path.GetFileName(_helper.DirectoryPath);
            if (!Directory.Exists(Path.Combine(_helper.DirectoryPath, "External_i18n")))
            {
                Directory.CreateDirectory(Path.Combine(_helper.DirectoryPath, "External_i18n"));
            }

            var result = new Dictionary<string, string>();
            var other = Path.GetFullPath(Path.Combine(_helper.DirectoryPath, ".."));
            
            foreach (var path in Directory.GetDirectories(other))
            {
                var actor = Path.GetFileName(path);
                // Skips this mod's own folder, as in LoadOtherModsData.
                if (actor == modName) continue;
                // Each direct subfolder is compared by name with this mod's folder name, so only
                // <sibling>/<modName>/i18n is considered.
                foreach (var folder in Directory.GetDirectories(path))
                {
                    var mod = Path.GetFileName(folder);
                    if (modName == mod)
                    {
                        // check external file
                        var customize = Path.Combine(folder, "i18n");
                        if (Directory.Exists(customize))
                        {
                            try
                            {
                                var fileName = Path.ChangeExtension(language, ".json");
                                var file = Path.Combine(folder, "i18n", fileName);
                                // The copy name is the source folder, this mod's name and the
                                // language file, for example "Foo.TelteLor.default.json", so that
                                // each source gets its own copy.
                                var _fileName = $"{actor}.{modName}.{fileName}";

                                var destination = Path.Combine(_helper.DirectoryPath, "External_i18n", _fileName);

                                // A source without a file for the requested language is skipped
                                // without any log entry.
                                if (File.Exists(file))
                                {
                                    if (File.Exists(destination))
                                    {
                                        File.Delete(destination);
                                    }
                                    File.Copy(file, destination);

                                    var json = _helper.Data.ReadJsonFile<Dictionary<string, string>>($"External_i18n/{_fileName}");
                                    if (json != null)
                                    {
                                        foreach (var item in json)
                                        {
                                            // The indexer is used instead of Add so that duplicate
                                            // keys across sources overwrite each other rather than
                                            // throwing.
                                            result[item.Key] = item.Value;
                                        }
                                        Debug.Log($"{actor}/{modName}/i18n/{fileName} loaded successfully.");
                                    }
                                    else
                                    {
                                        Debug.LogWarring($"{actor}/{modName}/i18n/{fileName} format error.");
                                    }
                                }

                            }
                            catch (Exception e)
                            {
                                Debug.LogError(e);
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
