/*
 * Turns a dynamically typed array of records, each with Key, Name and Enabled members, into a list
 * of sound event configs. CreateEvents walks the array by index and hands each record to
 * convertEvent, which wraps it in a private SoundEventConfig.
 */
using System;
using System.Collections.Generic;

using BrilaVan;

using System.Web.Helpers;


namespace BrilaVan.Data
{
    internal class SoundEventConfigFactory
    {
        private class SoundEventConfig : ISoundEventConfig
        {
            string key;
            string name;
            bool enabled;
            /// <summary>
            /// Configs built from only a key and a name start enabled.
            /// </summary>
            public SoundEventConfig(string aKey, String aName)
            {
                key = aKey;
                name = aName;
                enabled = true;
               
            }

            public SoundEventConfig(string aKey, String aName, bool enable)
            {
                key = aKey;
                name = aName;
                enabled = enable;
            }

            public string Key { get { return key; } }

            public string Name { get { return name; } }

            public bool Enabled { get { return enabled; } set { enabled = value; } }
        }



        public static List<ISoundEventConfig> CreateEvents(dynamic data)
        {       
            List<ISoundEventConfig> aEvents = new List<ISoundEventConfig>();

            // data must expose Length and an indexer at runtime; members are bound late, so a
            // record lacking Key, Name or Enabled throws only when convertEvent reaches it.
            for (int i = 0; i < data.Length; ++i)
            {
                dynamic eObj = data[i];

                SoundEventConfig evt = convertEvent(eObj);
                if (evt != null)
                {
                    aEvents.Add(evt);
                }
                 
            }
            return aEvents;
        }


        private static SoundEventConfig convertEvent(dynamic eventObject)
        {
            return new SoundEventConfig(eventObject.Key, eventObject.Name, eventObject.Enabled);
        }
    }

}
