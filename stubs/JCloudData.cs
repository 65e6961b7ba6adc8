// Stand-in for the JCloudData plug-in (iCloud key-value storage, global JCloudData,
// JCloudDataExternalChange, JCloudKeyValueChange): its keys live in PlayerPrefs. There is no
// iCloud here, so nothing raises ExternalChanges; the game's own cloud code builds the same
// change records and merges them.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class JCloudData
{
    private static Action<JCloudDataExternalChange> s_externalChanges;

    public static event Action<JCloudDataExternalChange> ExternalChanges
    {
        add { s_externalChanges += value; }
        remove { s_externalChanges -= value; }
    }

    public static bool HasKey(string key) { return PlayerPrefs.HasKey(key); }
    public static int GetInt(string key) { return PlayerPrefs.GetInt(key); }
    public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }
    public static string GetString(string key) { return PlayerPrefs.GetString(key); }
    public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

    /// <summary>PlayerPrefs keeps the keys; there is no cloud to push them to.</summary>
    public static bool Save() { return true; }

    internal static void ResetStatics()
    {
        s_externalChanges = null;
    }
}

public class JCloudDataExternalChange
{
    public JCloudDataExternalChange(IEnumerable<JCloudKeyValueChange> changedKeyValues)
    {
        ChangedKeyValues = changedKeyValues;
    }

    public IEnumerable<JCloudKeyValueChange> ChangedKeyValues { get; private set; }
}

public class JCloudKeyValueChange
{
    public JCloudKeyValueChange(string key, object oldValue, object newValue)
    {
        Key = key;
        OldValue = oldValue;
        NewValue = newValue;
    }

    public string Key { get; private set; }
    public object OldValue { get; private set; }
    public object NewValue { get; private set; }
}
