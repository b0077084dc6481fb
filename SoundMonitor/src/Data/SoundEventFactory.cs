/*
 * Creates sound events behind the ISoundEvent interface using a private implementation, so callers
 * never see the concrete type. Only EndTime can change after creation, which lets
 * SoundEventManager extend a stored event when merging.
 */
using BrilaVan.Data;
using System;

namespace SoundMonitor.Data
{
    class SoundEventFactory
    {
        public static ISoundEvent CreateEvent(string key, double inputProbability, DateTime start, DateTime end)
        {
            return new SoundEvent(key, inputProbability, start, end);
        }

        private class SoundEvent : ISoundEvent
        {
            /// <summary>
            /// Example: key "DogBark" with probability 60 gives "DogBark(60) : " followed by the
            /// start and end times in the current culture's default DateTime format.
            /// </summary>
            private string EVENT_INFO_FORMAT = "{0}({1}) : {2} - {3}";
            private string key;
            private double probability;
            private DateTime startTime;
            private DateTime endTime;

            public SoundEvent(string aKey, double inputProbability, DateTime start, DateTime end)
            {
                key = aKey;
                probability = inputProbability;
                startTime = start;
                endTime = end;
            }

            string ISoundEvent.Key => key;

            DateTime ISoundEvent.StartTime => startTime;

            DateTime ISoundEvent.EndTime {
                get => endTime; 
                set
                {
                    endTime = value;
                }
            }
            double ISoundEvent.Probability => probability;

            string ISoundEvent.Info => string.Format(EVENT_INFO_FORMAT, key, probability, startTime, endTime);


        }

    }
}
