using UnityEngine;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;

using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Keeps a copy of the save in a Google Play Games saved game. Loading compares the cloud copy
/// with the local keys and hands the differences to SaveManager, the same merge that iCloud
/// changes go through.
/// </summary>
public static class CloudAndroid
{
    public static void CommitSaveToCloud(string name, byte[] data, Action<bool> callback)
    {
        if(!PlayGamesPlatform.Instance.IsAuthenticated())
        {
            if(callback != null)
            {
                callback(false);
            }
            return;
        }

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(name, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
        {
            if(status != SavedGameRequestStatus.Success)
            {
                if(callback != null)
                {
                    callback(false);
                }
                return;
            }

            SavedGameMetadataUpdate update = new SavedGameMetadataUpdate.Builder().Build();
            savedGameClient.CommitUpdate(metadata, update, data, (SavedGameRequestStatus commitStatus, ISavedGameMetadata committed) =>
            {
                if(callback != null)
                {
                    callback(commitStatus == SavedGameRequestStatus.Success);
                }
            });
        });
    }

    public static void LoadFromCloud(string name)
    {
        if(!PlayGamesPlatform.Instance.IsAuthenticated())
            return;

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.OpenWithAutomaticConflictResolution(name, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, (SavedGameRequestStatus status, ISavedGameMetadata metadata) =>
        {
            if(status != SavedGameRequestStatus.Success)
                return;

            savedGameClient.ReadBinaryData(metadata, (SavedGameRequestStatus readStatus, byte[] data) =>
            {
                // A saved game that was never written reads as no data: nothing to merge.
                if(readStatus == SavedGameRequestStatus.Success && data != null && data.Length > 0)
                {
                    MergeCloudData(Encoding.ASCII.GetString(data));
                }
            });
        });
    }

    /// <summary>
    /// Builds a change for each key whose cloud value differs from the local one. The old value is
    /// the local one (the store's default when the key is absent), the new one the cloud's.
    /// </summary>
    static void MergeCloudData(string json)
    {
        JSONObject cloudData = new JSONObject(json);
        List<JCloudKeyValueChange> changes = new List<JCloudKeyValueChange>();

        foreach(string key in new string[] { "Level", "infBest" })
        {
            if(!cloudData.HasField(key))
                continue;

            int cloudValue = (int)cloudData.GetField(key).n;
            int localValue = SaveManager.GetInt(key);
            if(localValue != cloudValue)
            {
                changes.Add(new JCloudKeyValueChange(key, localValue, cloudValue));
            }
        }

        if(cloudData.HasField("Perfect") && cloudData.GetField("Perfect").str != null)
        {
            string cloudPerfect = cloudData.GetField("Perfect").str;
            string localPerfect = SaveManager.GetString("Perfect");
            if(localPerfect != cloudPerfect)
            {
                changes.Add(new JCloudKeyValueChange("Perfect", localPerfect, cloudPerfect));
            }
        }

        if(changes.Count > 0)
        {
            SaveManager.JCloudDataDidChangeExternally(new JCloudDataExternalChange(changes));
        }
    }
}
