/*
 * Keeps the sound event configs in memory and stores them as JSON in a file named by a relative
 * path, so its location follows the process working directory. The constructor loads the list once
 * through ReadConfigFile; callers read or change entries, then call Save to write the whole list
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;

using System.Web.Helpers;


namespace BrilaVan.Data
{
    /// <summary>
    /// 
    /// SoundEventConfigManager manages the Sound Event Configurations. It provides interfaces for
    /// reading and writing sound event configurations
    /// 
    /// </summary>
    public partial class SoundEventConfigManager
    {
        const string JSON_CONFIG_FILE_PATH = @"soundEventConfigs.json";
        List<ISoundEventConfig> soundEventConfigs;

        public SoundEventConfigManager()
        {
            Initialize();
        }


        /// <summary>
        /// Returns the live list, not a copy, so changes made through it are what Save writes.
        /// </summary>
        public List<ISoundEventConfig> SoundEventConfigs()
        {
            return soundEventConfigs;
        }


        /// <summary>
        /// Linear search using ordinal string equality on Key; the first match wins, and null comes
        /// back when no key matches.
        /// </summary>
        public ISoundEventConfig GetSoundEventConfig(string eventKey)
        {
            foreach (ISoundEventConfig soundEventConfig in soundEventConfigs)
            {
                if (soundEventConfig.Key == eventKey)
                {
                    return soundEventConfig;
                }
            }

            return null;
        }

        

        public void Save()
        {
            WriteConfigFile(soundEventConfigs); 
        }


        private void Initialize()
        {
            soundEventConfigs = ReadConfigFile();
        }


        private bool WriteConfigFile(List<ISoundEventConfig> events)
        {
            // FileMode.Create truncates an existing file, so each save replaces its contents with
            // the full current list.
            using (FileStream fileStream =  File.Open(JSON_CONFIG_FILE_PATH, FileMode.Create, FileAccess.Write))
            using (StreamWriter aWriter = new StreamWriter(fileStream))
            {
                aWriter.Write(Json.Encode(events));
            }
            return true;
        }
    }
}
