/*
 * Holds one double per StatType in Stat, fills it from PlayerPrefs when the object wakes and
 * writes every entry back on Save. CloudDataManager reads and replaces these values when syncing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Alritix.AOM
{
    /// <summary>
    /// The play statistics, read from PlayerPrefs (PP_STAT_&lt;name&gt;) when made and written back by
    /// Save.
    /// </summary>
    public class GamePlayStatManager : MonoBehaviour
    {
        private static GamePlayStatManager _instance;

        public static GamePlayStatManager Instance { get { return _instance; } }

        public Dictionary<StatType, double> Stat { get; private set; }

        private void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            Load();
        }

        public void Load()
        {
            // Load replaces the dictionary object itself, so references taken to the old Stat stop
            // seeing changes.
            Stat = new Dictionary<StatType, double>();
            foreach (StatType type in Enum.GetValues(typeof(StatType)))
            {
                // The key uses the enum member's name, so renaming a member resets its stored
                // value to the default 0. Invariant parsing matches the round-trip format that
                // Save writes.
                Stat[type] = double.Parse(PlayerPrefs.GetString("PP_STAT_" + type, "0"), CultureInfo.InvariantCulture);
            }
        }

        public void Save()
        {
            foreach (KeyValuePair<StatType, double> stat in Stat)
            {
                PlayerPrefs.SetString("PP_STAT_" + stat.Key, stat.Value.ToString("R", CultureInfo.InvariantCulture));
            }
            PlayerPrefs.Save();
        }
    }
}
