/*
 * Checks that SoundEventConfigManager loads soundEventConfigs.json, finds entries by exact key and
 * writes changes back. Each test runs in a new temporary folder that the constructor makes current
 * and Dispose undoes, because the manager works relative to the current directory. The
 * assembly-wide setting that turns off parallel tests keeps this folder change from reaching other
 * tests.
 */
using System;
using System.IO;
using BrilaVan.Data;
using Xunit;

namespace Backend.Tests
{
    public class SoundEventConfigTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is created, before the constructor changes folders, so
        /// Dispose can go back to it.
        /// </summary>
        private readonly string previousFolder = Directory.GetCurrentDirectory();

        public SoundEventConfigTests()
        {
            // soundEventConfigs.json is read and written in the current folder.
            string folder = Path.Combine(Path.GetTempPath(), "soundevents-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Directory.SetCurrentDirectory(folder);
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousFolder);
        }

        [Fact]
        public void SavesAChangeAndReadsItBack()
        {
            // With no file yet in the new folder, the manager starts with an empty list.
            Assert.Empty(new SoundEventConfigManager().SoundEventConfigs());

            File.WriteAllText("soundEventConfigs.json",
                "[{\"Key\":\"dog_bark\",\"Name\":\"Dog Barked\",\"Enabled\":true},{\"Key\":\"air_horn\",\"Name\":\"Air Horn Heard\",\"Enabled\":true}]");
            var manager = new SoundEventConfigManager();
            Assert.Equal(2, manager.SoundEventConfigs().Count);
            // Lookup is case-sensitive: "Dog_bark" does not match "dog_bark".
            Assert.Null(manager.GetSoundEventConfig("Dog_bark"));

            // The entry returned is the one the manager holds, so changing it and then calling
            // Save writes the change.
            manager.GetSoundEventConfig("dog_bark").Enabled = false;
            manager.Save();

            // A new manager reads the file again, which shows the change was saved and the other
            // entry kept its fields.
            var readBack = new SoundEventConfigManager();
            Assert.False(readBack.GetSoundEventConfig("dog_bark").Enabled);
            Assert.True(readBack.GetSoundEventConfig("air_horn").Enabled);
            Assert.Equal("Air Horn Heard", readBack.GetSoundEventConfig("air_horn").Name);
        }
    }
}
