/*
 * Stores per-tier open flags for the challenge event as one JSON object under a single
 * PlayerPrefsScript key, and derives tier information from progress data. A tier is an E_StepLevel
 * value that covers three trigger keys "STEP_n", starting at the tier's own value. The arithmetic
 * assumes consecutive tiers differ by 3. GetCurrentStepLevel walks the keys in order to find the
 * furthest tier reached. Saved flags belong to one event ID, and saving for a different ID resets
 * them.
 */
using System;
using System.Collections.Generic;
using LitJson;

namespace EventChallenge
{
    public static class EventChallengeScript_Helper
    {
        /// <summary>
        /// The whole SaveState, including the event ID and every tier flag, is serialized under
        /// this one key.
        /// </summary>
        private const string SAVE_KEY = "EVENT_CHALLENGE";

        /// <summary>
        /// local save
        /// </summary>
        public class SaveState
        {
            public class Data
            {
                public bool isOpen;
                public EventChallengeScript.E_StepLevel stepLevel = EventChallengeScript.E_StepLevel.NORMAL;
            }

            /// <summary>
            /// Identifies which event the flags in lstData belong to; SaveOpenState compares it on
            /// every save.
            /// </summary>
            public string saveOpenEventID = string.Empty;
            public List<Data> lstData = new List<Data>();
            
            /// <summary>
            /// Seeds closed entries for the three tiers. Because Add updates an existing entry
            /// instead of appending, calling this twice creates no duplicates.
            /// </summary>
            public void Initialize()
            {
                Add(EventChallengeScript.E_StepLevel.NORMAL, false);
                Add(EventChallengeScript.E_StepLevel.HARD, false);
                Add(EventChallengeScript.E_StepLevel.HELL, false);
            }

            public void Add(EventChallengeScript.E_StepLevel level, bool isOpen)
            {
                var data = lstData.Find(d => d.stepLevel == level);
                if(data == null)
                {
                    Data newData = new Data();
                    newData.stepLevel = level;
                    newData.isOpen = isOpen;
                    lstData.Add(newData);
                    return;
                }

                data.isOpen = isOpen;
            }

            /// <summary>
            /// A tier with no stored entry counts as closed.
            /// </summary>
            public bool IsOpen(EventChallengeScript.E_StepLevel level)
            {
                var data = lstData.Find(d => d.stepLevel == level);
                if(data == null) { return false; }
                
                return data.isOpen;
            }

            public void Clear()
            {
                lstData.Clear();
            }
        }

        public static void SaveOpenState(string openEventID, EventChallengeScript.E_StepLevel level, bool isOpen)
        {
            SaveState saveState = null;
            if(!PlayerPrefsScript.HasKey(SAVE_KEY))
            {
                saveState = new SaveState();
                saveState.Initialize();
            }
            else
            {
                string data = PlayerPrefsScript.GetString(SAVE_KEY);
                saveState = JsonMapper.ToObject<SaveState>(data);
            }

            if(saveState == null)
            {
                saveState = new SaveState();
            }

            // Switching to another event ID wipes every stored flag before this level is written,
            // so flags from different events never mix.
            if(saveState.saveOpenEventID != openEventID)
            {
                saveState.Clear();
                saveState.Initialize();
                saveState.saveOpenEventID = openEventID;
            }
            
            saveState.Add(level, isOpen);
            var savedata = JsonMapper.ToJson(saveState);
            PlayerPrefsScript.SetString(SAVE_KEY, savedata);
        }

        /// <summary>
        /// Reads the stored flag without comparing saveOpenEventID, so it reports whatever the last
        /// saved event recorded for that tier.
        /// </summary>
        public static bool IsOpenState(EventChallengeScript.E_StepLevel level)
        {
            if(!PlayerPrefsScript.HasKey(SAVE_KEY))
            {
                return false;
            }
            

            string data = PlayerPrefsScript.GetString(SAVE_KEY);
            var saveState = JsonMapper.ToObject<SaveState>(data);

            if(saveState == null)
            {
                return false;
            }

            return saveState.IsOpen(level);
        }

        public static EventInfoData GetEventInfoData(string openEventID)
        {
            return GameDataTable.Instance().GetEventInfoData(openEventID);
        }

        /// <summary>
        /// Returns up to three key/record pairs for the tier's steps, skipping keys absent from the
        /// progress data; a tier value of 4 yields STEP_4, STEP_5 and STEP_6. The list is empty
        /// when progressData is null or the level is NONE.
        /// </summary>
        public static List<KeyValuePair<string, EventTriggerProgressData>> GetTrggigerData(EventChallengeScript.E_StepLevel stepLevel, string openID, EventProgressData progressData)
        {
            var lstData = new List<KeyValuePair<string, EventTriggerProgressData>>();
            if(progressData == null || stepLevel == EventChallengeScript.E_StepLevel.NONE) { return lstData; }
            int steplevel = (int)stepLevel;
            for(int i = steplevel, max = (int)stepLevel + 3; i < max; ++i)
            {
                var key = $"STEP_{i}";
                EventTriggerProgressData triggerData;
                if(!progressData.trigger.TryGetValue(key, out triggerData))
                {
                    continue;
                }

                KeyValuePair<string, EventTriggerProgressData> data = new KeyValuePair<string, EventTriggerProgressData>(key, triggerData);
                lstData.Add(data);
            }

            return lstData;
        }

        public static EventChallengeScript.E_StepLevel GetCurrentStepLevel(string openEventID, EventProgressData progressData)
        {
            if(progressData == null) { return EventChallengeScript.E_StepLevel.NONE; }
            
            // Decides whether step nextIndex is unlocked. Indices of 10 or more and steps missing
            // from the table give false. A NONE start condition gives true. Otherwise the step
            // named by StartVal must be finished, and also rewarded when StartType is REWARD.
            Func<int, bool> isAllClear = (int nextIndex) =>
            {
                const int MAX_INDEX = 10;
                if(nextIndex >= MAX_INDEX)
                {
                    return false;
                }

                string key = $"STEP_{nextIndex.ToString()}";
                var eventTriggerData = GameDataTable.Instance().GetEventTriggerData(openEventID, key);
                if(eventTriggerData == null) { return false; }

                // none
                if(eventTriggerData.StartType == EVENT_START_TYPE.NONE)
                {
                    return true;
                }

                EventTriggerProgressData data;
                if(!progressData.trigger.TryGetValue(eventTriggerData.StartVal, out data))
                {
                    return false;
                }

                bool isClear = true;
                isClear &= data.finish;
                if(eventTriggerData.StartType == EVENT_START_TYPE.REWARD)
                {
                    isClear &= data.reward;
                }

                return isClear;
            };

            EventChallengeScript.E_StepLevel result = EventChallengeScript.E_StepLevel.NORMAL;
            const int START_STEP = 1;
            const int MAX_STEP = 10;
            // Each step from STEP_1 on must exist and be finished, and be rewarded when its start
            // type is REWARD. The first failure stops the walk.
            for(int i = START_STEP; i < MAX_STEP; ++i)
            {
                var key = $"STEP_{i.ToString()}";
                if(!progressData.trigger.ContainsKey(key)) { break; }
                if(!progressData.trigger[key].finish) { break; }

                var eventData = GameDataTable.Instance().GetEventTriggerData(openEventID, key);
                if(eventData != null)
                {
                    if(eventData.StartType == EVENT_START_TYPE.REWARD)
                    {
                        if(!progressData.trigger[key].reward) { break; }
                    }
                }

                // On steps 3, 6 and 9 the result advances one tier only if the step after it is
                // unlocked. For example, STEP_1 to STEP_3 cleared with STEP_4 unlocked raises
                // NORMAL by 3.
                if(i % 3 == 0)
                {
                    if(!isAllClear(i + 1))
                    {
                        break;
                    }

                    result = result + 3;
                }
            }
            
            // A result whose value reaches MAX_STEP is clamped to HELL.
            if((int)result >= MAX_STEP)
            {
                result = EventChallengeScript.E_StepLevel.HELL;
            }

            return result;
        }

        /// <summary>
        /// NONE and NORMAL come back unchanged; any other tier drops by 3.
        /// </summary>
        public static EventChallengeScript.E_StepLevel PrevStepLevel(EventChallengeScript.E_StepLevel level)
        {
            if(level == EventChallengeScript.E_StepLevel.NONE || level == EventChallengeScript.E_StepLevel.NORMAL)
            {
                return level;
            }

            var newLevel = level;
            newLevel = newLevel - 3;
            return newLevel;
        }

        public static EventChallengeScript.E_StepLevel NextStepLevel(EventChallengeScript.E_StepLevel level)
        {
            // HELL, the last tier, is returned unchanged.
            if(level == EventChallengeScript.E_StepLevel.HELL)
            {
                return level;
            }

            var newLevel = level;
            newLevel = newLevel + 3;
            return newLevel;
        }

        /// <summary>
        /// Concatenates the tier's three step indices after "STEP_"; a tier value of 4 gives
        /// "STEP_456".
        /// </summary>
        public static string GetAdditionalTriggerKey(EventChallengeScript.E_StepLevel level)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int levelIndex = (int)level;
            for(int i = levelIndex, max = levelIndex + 3; i < max; ++i)
            {
                sb.Append(i);
            }

            return string.Format("STEP_{0}", sb.ToString());
        }
    }
}
