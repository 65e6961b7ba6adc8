/*
 * Wraps the JCloudData key-value store that holds saved progress. Initialise subscribes to
 * external cloud changes and folds in values left in PlayerPrefs. The change handler reconciles
 * each changed key, and Save writes the store and also pushes a JSON snapshot through
 * CloudAndroid. For Level and infBest the higher value wins, and Perfect strings are merged
 * through LevelManager. A static flag, set when a higher cloud level triggers a jump, makes the
 * next Save call return without saving unless it is overridden.
 */
using UnityEngine;

using System.Text;

public class SaveManager
{
    public static void Initialise()
    {
        JCloudData.ExternalChanges += JCloudDataDidChangeExternally;

        // OverrideSave is applied only when it is above the stored level. It is deleted either
        // way, so it is used just once.
        if(PlayerPrefs.HasKey("OverrideSave"))
        {
            if(PlayerPrefs.GetInt("OverrideSave") > JCloudData.GetInt("Level"))
            {
                JCloudData.SetInt("Level", PlayerPrefs.GetInt("OverrideSave"));
                Game.Instance.SetMaxLevelVisitedViaOverride(PlayerPrefs.GetInt("OverrideSave"));
                JCloudData.Save();
            }
            PlayerPrefs.DeleteKey("OverrideSave");
        }

        // Level_b3 is copied over unconditionally, even when lower, and then deleted so this runs
        // only once.
        if(PlayerPrefs.HasKey("Level_b3"))
        {
            JCloudData.SetInt("Level", PlayerPrefs.GetInt("Level_b3"));
            PlayerPrefs.DeleteKey("Level_b3");
            JCloudData.Save();
        }
    }

    public static bool HasKey(string name)
    {
        return JCloudData.HasKey(name);
    }

    /// <summary>
    /// Set when a higher cloud level causes a jump, and cleared by the next Save call.
    /// </summary>
    static bool m_supressSave = false;
    public static void JCloudDataDidChangeExternally(JCloudDataExternalChange change)
    {
        Debug.Log("JCloud!");
        foreach(JCloudKeyValueChange keyValuePair in change.ChangedKeyValues)
        {
            string key = keyValuePair.Key;
            switch(key)
            {
                case "Level": {
                    // A new value is accepted when it is non-null and not below the old one, or
                    // when there is no old value; otherwise the old value is kept. For example,
                    // old 7 and new 9 store 7 again and jump the game to 9.
                    if(keyValuePair.NewValue != null && (keyValuePair.OldValue == null || (int)keyValuePair.NewValue >= (int)keyValuePair.OldValue)) {
                        if(keyValuePair.OldValue != null && (int)keyValuePair.NewValue > (int)keyValuePair.OldValue)
                        {
                            //We have higher level from cloud
                            //Revert to max visited and take us to that level.
                            JCloudData.SetInt("Level", (int)keyValuePair.OldValue);
                            Game.Instance.DoJump((int)keyValuePair.NewValue);
                            // Makes the next Save call skip writing. The save at the end of this
                            // handler still runs, because it calls JCloudData.Save directly.
                            m_supressSave = true;
                        }
                        else if(keyValuePair.OldValue == null)
                        {
                            JCloudData.SetInt("Level", (int)keyValuePair.NewValue);
                        }
                    }
                    else {
                        //We have higher level from local
                        JCloudData.SetInt("Level", (int)keyValuePair.OldValue);
                    }
                }
                break;
                case "infBest": {
                    // The best score is pushed to the game only when the cloud value is accepted.
                    if(keyValuePair.NewValue != null && (keyValuePair.OldValue == null || (int)keyValuePair.NewValue >= (int)keyValuePair.OldValue)) {
                        JCloudData.SetInt("infBest", (int)keyValuePair.NewValue);
                        Game.Instance.SetBestInfiniteScore((int)keyValuePair.NewValue);
                    }
                    else {
                        JCloudData.SetInt("infBest", (int)keyValuePair.OldValue);
                    }
                }
                break;
                case "Perfect": {
                    // When only one side is present, that side is merged. When both are present,
                    // the new value is what gets passed to MergePerfects.
                    if(keyValuePair.NewValue == null)
                    {
                        string mergedString = Game.Instance.LevelManager.MergePerfects((string)keyValuePair.OldValue);
                        JCloudData.SetString("Perfect", mergedString);
                    }
                    else if(keyValuePair.OldValue == null)
                    {
                        string mergedString = Game.Instance.LevelManager.MergePerfects((string)keyValuePair.NewValue);
                        JCloudData.SetString("Perfect", mergedString);
                    }
                    else {
                        string mergedString = Game.Instance.LevelManager.MergePerfects((string)keyValuePair.NewValue);
                        JCloudData.SetString("Perfect", mergedString);
                    }
                }
                break;
            }
        }

        // One save runs after every changed key has been handled.
        JCloudData.Save();
    }

    public static int GetInt(string name)
    {
        return JCloudData.GetInt(name);
    }

    public static void SetInt(string name, int value)
    {
        JCloudData.SetInt(name, value);
    }

    public static string GetString(string name)
    {
        return JCloudData.GetString(name);
    }

    public static void SetString(string name, string value)
    {
        JCloudData.SetString(name, value);
    }

    public static void Save(bool overrideSupress = false)
    {
        // A suppressed call only clears the flag. Passing overrideSupress as true skips the
        // suppression.
        if(m_supressSave && !overrideSupress)
        {
            m_supressSave = false;
            return;
        }
        m_supressSave = false;
        JCloudData.Save();

        var gameDataJSON = new JSONObject();
        gameDataJSON.AddField("Level", GetInt("Level"));
        gameDataJSON.AddField("infBest", GetInt("infBest"));
        gameDataJSON.AddField("Perfect", GetString("Perfect"));
        // Snapshots the three keys as ASCII JSON under the name "Game". ASCII encoding turns any
        // non-ASCII character into '?'.
        CloudAndroid.CommitSaveToCloud("Game", ASCIIEncoding.ASCII.GetBytes(gameDataJSON.ToString()), null);
    }
}
