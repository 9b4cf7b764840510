// Stand-in for the ServerSync library: only the members the mod calls. Config entries are kept per
// ConfigSync; CustomSyncedValue raises ValueChanged whenever its value is set.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace ServerSync
{
    public class ConfigSync
    {
        public readonly string Name;
        public string DisplayName;
        public string CurrentVersion;
        public string MinimumRequiredVersion;
        internal readonly List<object> Entries = new List<object>();

        public ConfigSync(string name) { Name = name; }

        public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
        {
            foreach (var e in Entries)
                if (e is SyncedConfigEntry<T> s && s.SourceConfig == configEntry) return s;
            var synced = new SyncedConfigEntry<T>(configEntry);
            Entries.Add(synced);
            return synced;
        }

        /// <summary>
        /// Here this only adds a plain synced entry; in ServerSync the locking entry also decides
        /// whether the server's values lock out client edits.
        /// </summary>
        public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible => AddConfigEntry(lockingConfig);
    }

    public class SyncedConfigEntry<T>
    {
        public readonly ConfigEntry<T> SourceConfig;
        public bool SynchronizedConfig = true;
        public SyncedConfigEntry(ConfigEntry<T> sourceConfig) { SourceConfig = sourceConfig; }
        public T Value { get => SourceConfig.Value; set => SourceConfig.Value = value; }
    }

    public class CustomSyncedValue<T>
    {
        public readonly string Identifier;
        public readonly ConfigSync ConfigSync;
        private T _value;
        public event Action ValueChanged;

        public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default)
        {
            ConfigSync = configSync; Identifier = identifier; _value = value;
        }

        public T Value
        {
            get => _value;
            set { _value = value; ValueChanged?.Invoke(); }
        }

        public void AssignLocalValue(T value) => Value = value;
    }
}
