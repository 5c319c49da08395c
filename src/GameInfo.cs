/*
 * Keeps build metadata as label-to-value pairs read from a plain-text file, where each line is a
 * Keys label ending in ': ' followed by its value. Properties loads the file before its first use
 * and again whenever BuildPath is assigned. It exposes each entry as a string getter that gives
 * empty for missing values, accepts checked edits through Set, and writes the non-null entries
 * back with Save. All state lives in one shared static dictionary, so a Set not followed by Save
 * is lost on the next BuildPath assignment. Failures are reported through LastError and return
 * values rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GameInfo
{
    public static class Properties
    {
        /// <summary>
        /// Combined with BuildPath to form the path that Initialize reads and Save writes. With an
        /// empty BuildPath it resolves against the process's current directory.
        /// </summary>
        internal static string FileName { get { return "gameinfo.txt"; } }
        /// <summary>
        /// Set to empty before the static constructor runs, so the first load looks for the file in
        /// the current directory.
        /// </summary>
        private static string buildPath = string.Empty;
        /// <summary>
        /// After Initialize this always holds one entry per Keys label. A null value means the
        /// label was absent from the file, had nothing after it, or the read failed.
        /// </summary>
        internal static Dictionary<string, string> GameInfo;

        /// <summary>
        /// Holds the message from the latest failed load, Set or Save; a successful call does not
        /// assign it.
        /// </summary>
        public static string LastError { get; internal set; }

        /// <summary>
        /// Each getter indexes the dictionary directly, which cannot throw because Initialize adds
        /// every key. Null values come back as an empty string, so callers need no null check.
        /// </summary>
        public static string BackupLocation { get { if (GameInfo[Keys.BackupLocation] != null) return GameInfo[Keys.BackupLocation]; return string.Empty; } }
        public static string Branch { get { if (GameInfo[Keys.Branch] != null) return GameInfo[Keys.Branch]; return string.Empty; } }
        public static string BuildId { get { if (GameInfo[Keys.BuildId] != null) return GameInfo[Keys.BuildId]; return string.Empty; } }
        public static string BuildName { get { if (GameInfo[Keys.BuildName] != null) return GameInfo[Keys.BuildName]; return string.Empty; } }
        public static string ChangelistAssets { get { if (GameInfo[Keys.ChangelistAssets] != null) return GameInfo[Keys.ChangelistAssets]; return string.Empty; } }
        public static string ChangelistCode { get { if (GameInfo[Keys.ChangelistCode] != null) return GameInfo[Keys.ChangelistCode]; return string.Empty; } }
        public static string MadeBy { get { if (GameInfo[Keys.MadeBy] != null) return GameInfo[Keys.MadeBy]; return string.Empty; } }
        public static string OriginalShareLocation { get { if (GameInfo[Keys.OriginalShareLocation] != null) return GameInfo[Keys.OriginalShareLocation]; return string.Empty; } }
        public static string Platform { get { if (GameInfo[Keys.Platform] != null) return GameInfo[Keys.Platform]; return string.Empty; } }
        public static string ProjectForumUrl { get { if (GameInfo[Keys.ProjectForumUrl] != null) return GameInfo[Keys.ProjectForumUrl]; return string.Empty; } }
        public static string ReleaseNotesUrl { get { if (GameInfo[Keys.ReleaseNotesUrl] != null) return GameInfo[Keys.ReleaseNotesUrl]; return string.Empty; } }
        public static string Scenes { get { if (GameInfo[Keys.Scenes] != null) return GameInfo[Keys.Scenes]; return string.Empty; } }
        /// <summary>
        /// Splits on commas and drops empty pieces without trimming. A stored 'A,,B' gives 'A' and
        /// 'B', 'A, B' gives 'A' and ' B', and an empty value gives an empty array.
        /// </summary>
        public static string[] ScenesAsArray { get { return Scenes.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries); } }
        public static string SpecialSyncRules { get { if (GameInfo[Keys.SpecialSyncRules] != null) return GameInfo[Keys.SpecialSyncRules]; return string.Empty; } }
        public static string[] SpecialSyncRulesAsArray { get { return SpecialSyncRules.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries); } }
        public static string Type { get { if (GameInfo[Keys.Type] != null) return GameInfo[Keys.Type]; return string.Empty; } }
        public static string Configuration { get { if (GameInfo[Keys.Configuration] != null) return GameInfo[Keys.Configuration]; return string.Empty; } }

        public static string BuildPath
        {
            get
            {
                return buildPath;
            }
            set
            {
                buildPath = value;
                // The reload rebuilds the dictionary from scratch, so values changed by Set but
                // not yet saved are discarded. A null path makes Path.Combine throw, which
                // Initialize catches and records in LastError.
                Initialize();
            }
        }

        static Properties()
        {
            Initialize();
        }

        private static void Initialize()
        {
            // Every key starts as null on each call, so a label missing from the newly read file
            // keeps no value from an earlier load or Set.
            GameInfo = new Dictionary<string, string>
            {
                {Keys.Branch, null},
                {Keys.Type, null},
                {Keys.BuildId, null},
                {Keys.ChangelistAssets, null},
                {Keys.ChangelistCode, null},
                {Keys.BuildName, null},
                {Keys.Platform, null},
                {Keys.Configuration, null},
                {Keys.MadeBy, null},
                {Keys.OriginalShareLocation, null},
                {Keys.BackupLocation, null},
                {Keys.SpecialSyncRules, null},
                {Keys.ProjectForumUrl, null},
                {Keys.ReleaseNotesUrl, null},
                {Keys.Scenes, null}
            };
            
            try
            {
                // The file is decoded as ASCII. Any failure here, such as a missing file, leaves
                // every value null.
                using (var stream = new StreamReader(Path.Combine(BuildPath, FileName), Encoding.ASCII))
                {
                    for (string line; (line = stream.ReadLine()) != null; )
                    {
                        // No label is a prefix of another, so Where yields at most one entry per
                        // line. TakeWhile drops it when the line is exactly the label with nothing
                        // after it, leaving that entry unchanged. Lines with no known label are
                        // ignored, and a repeated label keeps the value from its last line that
                        // has one.
                        foreach (var gameInfo in GameInfo.Where(gi => line.StartsWith(gi.Key))
                                                       .TakeWhile(gi => line.Length != gi.Key.Length))
                        {
                            // Stores everything after the label, untrimmed; for example 'Build ID:
                            // 42' stores '42'.
                            GameInfo[gameInfo.Key] = line.Substring(gameInfo.Key.Length);
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The dictionary was already reset above, so after a failed read every getter
                // returns an empty string.
                LastError = string.Format("Failed to get GameInfo, cannot read file: {0}. Exception: {1}", FileName, e.Message);
            }
        }

        /// <summary>
        /// Builds text in the file's own line format, one line per non-null entry in dictionary
        /// order. With expandArrays, Scenes and SpecialSyncRules are instead printed as their bare
        /// label followed by one ' -&gt; item' line per comma-separated item. For example, Scenes
        /// holding 'A,B' becomes 'Scenes: ', ' -&gt; A', ' -&gt; B'.
        /// </summary>
        public static string GetAllAsString(bool expandArrays = false)
        {
            StringBuilder outputInfo = new StringBuilder();

            foreach(var info in GameInfo.Where(gi => gi.Value != null))
            {
                if(expandArrays)
                {
                    if(info.Key == Keys.Scenes || info.Key == Keys.SpecialSyncRules)
                    {
                        outputInfo.AppendLine(info.Key);
                        foreach(var value in info.Value.Split(new []{","}, StringSplitOptions.RemoveEmptyEntries))
                        {
                            outputInfo.AppendLine(string.Format(" -> {0}", value));
                        }
                        continue;
                    }
                }
                
                // Labels already end in ': ', so no separator is added. An entry set to an empty
                // string prints as the bare label.
                outputInfo.AppendLine(string.Format("{0}{1}", info.Key, info.Value));
            }

            return outputInfo.ToString();
        }

        /// <summary>
        /// Sets a value that will be saved on next call of <see cref="Save(string)"/>.
        /// </summary>
        /// <param name="key">Must be one of the properties available in <see cref="Keys"/>.</param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Set(string key, string value)
        {
            // Keys must be the full label strings from Keys, including the trailing ': ', so
            // 'Branch' alone is rejected. The message quotes each label after a space, and
            // Substring(1) drops the space before the first one.
            if (GameInfo.ContainsKey(key) == false)
            {
                var stringBuilder = new StringBuilder();
                foreach(var gameInfoKey in GameInfo.Keys)
                {
                    stringBuilder.Append(string.Format(" '{0}'", gameInfoKey));
                }

                LastError = string.Format("Key '{0}' is not supported. Must be one of these: {1}", key, stringBuilder.ToString().Substring(1));
                return false;
            }

            // These three keys accept only their exact, case-sensitive values, and a null value
            // fails the check. For other keys a null is stored, and Save and GetAllAsString then
            // omit that entry.
            if (key == Keys.Platform && value != Platforms.Pc && value != Platforms.Durango && value != Platforms.Orbis)
            {
                LastError = string.Format("Platform value '{0}' is not supported. Must be one of these: '{1}' '{2}' '{3}'", value, Platforms.Pc, Platforms.Durango, Platforms.Orbis);
                return false;
            }

            if(key == Keys.Type && value != Types.Editor && value != Types.Steam && value != Types.Sushi)
            {
                LastError = string.Format("Type value '{0}' is not supported. Must be one of these: '{1}' '{2}' '{3}'", value, Types.Editor, Types.Steam, Types.Sushi);
                return false;
            }

            if(key == Keys.Configuration && value != Configurations.Release && value != Configurations.Debug)
            {
                LastError = string.Format("Configuration value '{0}' is not supported. Must be one of these: '{1}' '{2}'", value, Configurations.Release, Configurations.Debug);
                return false;
            }

            // Only the in-memory value changes. Nothing reaches disk until Save, and assigning
            // BuildPath before then discards the change.
            GameInfo[key] = value;
            return true;
        }

        /// <summary>
        /// Saves the set values to the game info file.
        /// </summary>
        /// <param name="_buildPath">Optional. Will override <see cref="BuildPath"/>.</param>
        /// <returns></returns>
        public static bool Save(string _buildPath = "")
        {
            if (string.IsNullOrEmpty(_buildPath))
            {
                // An empty argument falls back to BuildPath. An override is used for this write
                // only and does not change BuildPath.
                _buildPath = BuildPath ?? string.Empty;
            }

            try
            {
                // Overwrites the whole file because append is false, so earlier lines without a
                // known label are not kept. ASCII encoding writes any non-ASCII character as '?'.
                using (var stream = new StreamWriter(Path.Combine(_buildPath, FileName), false, Encoding.ASCII))
                {
                    foreach(var gameInfo in GameInfo.Where(gi => gi.Value != null))
                    {
                        stream.WriteLine("{0}{1}", gameInfo.Key, gameInfo.Value);
                    }
                }
            }
            catch(Exception e)
            {
                LastError = string.Format("[Submit gameinfo updates] Failed to write to file '{0}'. Exception: {1}", FileName, e.Message);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Each label is both a dictionary key and the line prefix that Initialize parses and Save
    /// writes. Changing one stops existing files that use the old text from being read for that
    /// entry.
    /// </summary>
    public static class Keys
    {
        public static string BackupLocation { get { return "Backup Location: "; } }
        public static string BuildName { get { return "Build Name: "; } }
        public static string BuildId { get { return "Build ID: "; } }
        public static string ChangelistCode { get { return "Changelist Code: "; } }
        public static string ChangelistAssets { get { return "Changelist Assets: "; } }
        public static string SpecialSyncRules { get { return "Special Sync Rules: "; } }
        public static string MadeBy { get { return "Made By: "; } }
        public static string Type { get { return "Type: "; } }
        public static string Branch { get { return "Branch: "; } }
        public static string Scenes { get { return "Scenes: "; } }
        public static string OriginalShareLocation { get { return "Original Share Location: "; } }
        public static string Platform { get { return "Platform: "; } }
        public static string ProjectForumUrl { get { return "Project Forum: "; } }
        public static string ReleaseNotesUrl { get { return "Release Notes: "; } }
        public static string Configuration { get { return "Configuration: "; } }
    }

    /// <summary>
    /// The only values Set accepts for Keys.Type.
    /// </summary>
    public static class Types
    { 
        public static string Editor { get { return "Editor Build"; } }
        public static string Sushi { get { return "Sushi Build"; } }
        public static string Steam { get { return "Steam Build"; } }
    }
    
    /// <summary>
    /// The only values Set accepts for Keys.Platform.
    /// </summary>
    public static class Platforms
    {
        public static string Pc { get { return "PC"; } }
        public static string Orbis { get { return "Orbis"; } }
        public static string Durango { get { return "Durango"; } }
    }

    /// <summary>
    /// The only values Set accepts for Keys.Configuration.
    /// </summary>
    public static class Configurations 
    {
        public static string Release { get { return "Release"; } }
        public static string Debug { get { return "Debug"; } }
    }
}
