/*
 * These tests drive the static Properties class through a temporary folder. Each test writes a
 * gameinfo.txt, assigns BuildPath to load it, then checks the getters, Set validation,
 * GetAllAsString formatting, Save output and LastError messages. Because assigning BuildPath is
 * what reads the file, every test writes the file before that assignment. xunit builds a new
 * instance for each test, so each test gets a fresh folder from the field initializer, and Dispose
 * removes it.
 */
using System;
using System.IO;
using Xunit;

namespace GameInfo.Tests
{
    /// <summary>
    /// Properties is static, so every test stays in this one class and xunit runs them one at a time,
    /// each with its own temporary folder.
    /// </summary>
    public class PropertiesTests : IDisposable
    {
        /// <summary>
        /// The initializer runs once per test instance. WriteGameInfo and the Save targets in the
        /// tests build their paths on this full path.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            // The delete is recursive so it also removes gameinfo.txt and the "other" subfolder
            // that SaveWritesTheSetValuesBack creates.
            Directory.Delete(folder, true);
        }

        private void WriteGameInfo(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(folder, "gameinfo.txt"), lines);
        }

        private static string Lines(params string[] lines)
        {
            // Each expected line ends with Environment.NewLine, including the last one. For
            // example, Lines("a", "b") gives "a", newline, "b", newline.
            return string.Join(Environment.NewLine, lines) + Environment.NewLine;
        }

        [Fact]
        public void BuildPathReadsEachValueAfterItsKey()
        {
            // "Type" appears twice here, and the expected "Editor Build" shows that the later line
            // wins. "Branch: " has an empty value.
            WriteGameInfo("Backup Location: backup", "Branch: ", "Build ID: 1234", "Build Name: nightly",
                "Changelist Assets: 11", "Changelist Code: 12", "Made By: builder", "Original Share Location: share",
                "Platform: PC", "Project Forum: forum", "Release Notes: notes", "Scenes: Menu",
                "Special Sync Rules: rule", "Type: Steam Build", "Type: Editor Build");

            Properties.BuildPath = folder;

            Assert.Equal("backup", Properties.BackupLocation);
            Assert.Equal("1234", Properties.BuildId);
            Assert.Equal("nightly", Properties.BuildName);
            Assert.Equal("11", Properties.ChangelistAssets);
            Assert.Equal("12", Properties.ChangelistCode);
            Assert.Equal("builder", Properties.MadeBy);
            Assert.Equal("share", Properties.OriginalShareLocation);
            Assert.Equal("PC", Properties.Platform);
            Assert.Equal("forum", Properties.ProjectForumUrl);
            Assert.Equal("notes", Properties.ReleaseNotesUrl);
            Assert.Equal("Menu", Properties.Scenes);
            Assert.Equal("rule", Properties.SpecialSyncRules);
            Assert.Equal("Editor Build", Properties.Type);
            // A key missing from the file reads as an empty string.
            Assert.Equal("", Properties.Configuration);
            Assert.Equal("", Properties.Branch);
            // A key with an empty value is left out of the listing.
            Assert.DoesNotContain("Branch", Properties.GetAllAsString());
        }

        [Fact]
        public void ListsSplitOnCommasAndDropEmptyEntries()
        {
            WriteGameInfo("Scenes: A,,B,");

            Properties.BuildPath = folder;

            // "A,,B," yields only A and B, and a list key absent from the file gives an empty
            // array.
            Assert.Equal(new[] { "A", "B" }, Properties.ScenesAsArray);
            Assert.Empty(Properties.SpecialSyncRulesAsArray);
        }

        [Fact]
        public void GetAllAsStringPrintsPresentValuesAndExpandsLists()
        {
            WriteGameInfo("Scenes: A,B", "Build ID: 7", "Special Sync Rules: rule");
            Properties.BuildPath = folder;

            // The output follows a fixed key order, not file order: Scenes was written first but
            // prints last.
            Assert.Equal(Lines("Build ID: 7", "Special Sync Rules: rule", "Scenes: A,B"), Properties.GetAllAsString());
            // With expansion on, list keys print with an empty value followed by one " -> item"
            // line per entry. Build ID is not a list, so it stays on a single line.
            Assert.Equal(Lines("Build ID: 7", "Special Sync Rules: ", " -> rule", "Scenes: ", " -> A", " -> B"),
                Properties.GetAllAsString(true));
        }

        [Fact]
        public void SetRefusesUnknownKeysAndUnknownValues()
        {
            Properties.BuildPath = folder;

            Assert.False(Properties.Set("Owner: ", "me"));
            Assert.StartsWith("Key 'Owner: ' is not supported. Must be one of these: 'Branch: ' 'Type: '", Properties.LastError);
            Assert.False(Properties.Set(Keys.Platform, "pc"));
            Assert.Equal("Platform value 'pc' is not supported. Must be one of these: 'PC' 'Durango' 'Orbis'", Properties.LastError);
            // A null value appears as '' in the message.
            Assert.False(Properties.Set(Keys.Type, null));
            Assert.Equal("Type value '' is not supported. Must be one of these: 'Editor Build' 'Steam Build' 'Sushi Build'", Properties.LastError);
            Assert.False(Properties.Set(Keys.Configuration, "Retail"));
            Assert.Equal("Configuration value 'Retail' is not supported. Must be one of these: 'Release' 'Debug'", Properties.LastError);
            // The rejected Set calls stored nothing.
            Assert.Equal("", Properties.GetAllAsString());

            Assert.True(Properties.Set(Keys.Platform, Platforms.Durango));
            Assert.True(Properties.Set(Keys.Type, Types.Sushi));
            Assert.True(Properties.Set(Keys.Configuration, Configurations.Debug));
            // Made By takes free text, while the tests restrict Platform, Type and Configuration
            // to fixed choices.
            Assert.True(Properties.Set(Keys.MadeBy, "anyone at all"));
            Assert.Equal(Lines("Type: Sushi Build", "Platform: Durango", "Configuration: Debug", "Made By: anyone at all"),
                Properties.GetAllAsString());
        }

        [Fact]
        public void SaveWritesTheSetValuesBack()
        {
            string fileName = Path.Combine(folder, "gameinfo.txt");
            string other = Directory.CreateDirectory(Path.Combine(folder, "other")).FullName;
            WriteGameInfo("Build ID: 1", "Made By: old", "Unknown: kept out");
            Properties.BuildPath = folder;

            Properties.Set(Keys.BuildId, "2");
            // Setting null removes the key, so Made By is not saved. The unrecognized "Unknown"
            // line is not written back either.
            Properties.Set(Keys.MadeBy, null);
            Assert.True(Properties.Save());
            Assert.Equal(new[] { "Build ID: 2" }, File.ReadAllLines(fileName));

            Properties.Set(Keys.Branch, "main");
            // Saving to another folder leaves the original file unchanged.
            Assert.True(Properties.Save(other));
            Assert.Equal(new[] { "Build ID: 2" }, File.ReadAllLines(fileName));

            Properties.BuildPath = other;
            Assert.Equal("main", Properties.Branch);
            Assert.Equal("2", Properties.BuildId);

            // Reassigning BuildPath rereads the file, which discards the unsaved "dev".
            Properties.Set(Keys.Branch, "dev");
            Properties.BuildPath = other;
            Assert.Equal("main", Properties.Branch);
        }

        [Fact]
        public void ReadAndWriteFailuresSetLastError()
        {
            string missing = Path.Combine(folder, "missing");

            Properties.BuildPath = folder;

            // With no file present, the getters return empty strings, and LastError names the file
            // and its full path.
            Assert.Equal("", Properties.GetAllAsString());
            Assert.Equal("", Properties.BuildId);
            Assert.StartsWith("Failed to get GameInfo, cannot read file: gameinfo.txt.", Properties.LastError);
            Assert.Contains(Path.Combine(folder, "gameinfo.txt"), Properties.LastError);

            // Saving into a folder that does not exist fails and sets LastError.
            Assert.False(Properties.Save(missing));
            Assert.StartsWith("[Submit gameinfo updates] Failed to write to file 'gameinfo.txt'.", Properties.LastError);
            Assert.Contains(missing, Properties.LastError);
        }
    }
}
