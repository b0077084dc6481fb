using System.Collections.Generic;
using System.IO;

using System.Web.Helpers;


namespace BrilaVan.Data
{
    public partial class SoundEventConfigManager
    {
        /// <summary>
        /// Reads the list that WriteConfigFile writes; with no file the list is empty.
        /// </summary>
        private List<ISoundEventConfig> ReadConfigFile()
        {
            if (!File.Exists(JSON_CONFIG_FILE_PATH))
            {
                return new List<ISoundEventConfig>();
            }

            return SoundEventConfigFactory.CreateEvents(Json.Decode(File.ReadAllText(JSON_CONFIG_FILE_PATH)));
        }
    }
}
