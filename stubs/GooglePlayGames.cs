// Stand-in for the Google Play Games plug-in (GooglePlayGames): sign-in succeeds and marks
// Social.localUser authenticated; saved games are files "<name>.sav" in the cloud folder the host
// names (EngineHost.CloudFolder), so two save folders sharing one act as two devices on one
// account. Calls back at once; commits and reads are recorded ("cloud: ...").
using System;
using System.IO;
using UnityEngine;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static PlayGamesPlatform s_instance;

        private readonly ISavedGameClient m_savedGameClient = new FileSavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (s_instance == null) s_instance = new PlayGamesPlatform();
                return s_instance;
            }
        }

        /// <summary>
        /// The configuration is ignored in this stub, whereas the real plug-in keeps it and applies
        /// its sign-in and saved-game options.
        /// </summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            if (s_instance == null) s_instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public ISavedGameClient SavedGame { get { return m_savedGameClient; } }

        public void Authenticate(Action<bool> callback)
        {
            Social.SetAuthenticated(true);
            EngineHost.Record("social", "signed in");
            if (callback != null) callback(true);
        }

        public bool IsAuthenticated()
        {
            return Social.localUser.authenticated;
        }

        internal static void ResetStatics()
        {
            s_instance = null;
        }

        private sealed class Metadata : ISavedGameMetadata
        {
            public Metadata(string filename) { Filename = filename; }

            public string Filename { get; private set; }
        }

        private sealed class FileSavedGameClient : ISavedGameClient
        {
            private static string PathOf(ISavedGameMetadata metadata)
            {
                return Path.Combine(EngineHost.CloudFolder, metadata.Filename + ".sav");
            }

            /// <summary>
            /// The data source and conflict strategy are ignored and no conflict ever arises,
            /// unlike the real client, which can resolve differing copies from two devices by the
            /// given strategy before calling back.
            /// </summary>
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                if (!Instance.IsAuthenticated()) callback(SavedGameRequestStatus.AuthenticationError, null);
                else callback(SavedGameRequestStatus.Success, new Metadata(filename));
            }

            /// <summary>
            /// The metadata update is ignored in this stub, so no description or played time is
            /// kept with the save, unlike the real client, which stores them alongside the data.
            /// </summary>
            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
            {
                if (!Instance.IsAuthenticated())
                {
                    callback(SavedGameRequestStatus.AuthenticationError, metadata);
                    return;
                }
                byte[] data = updatedBinaryData ?? new byte[0];
                Directory.CreateDirectory(EngineHost.CloudFolder);
                File.WriteAllBytes(PathOf(metadata), data);
                EngineHost.Record("cloud", "saved " + metadata.Filename + " (" + data.Length + " bytes)");
                callback(SavedGameRequestStatus.Success, metadata);
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                if (!Instance.IsAuthenticated())
                {
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }
                string path = PathOf(metadata);
                byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
                EngineHost.Record("cloud", "loaded " + metadata.Filename + " (" + data.Length + " bytes)");
                completedCallback(SavedGameRequestStatus.Success, data);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    /// <summary>Sign-in options; the stand-in's saved games are always on.</summary>
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames() { return this; }

            public PlayGamesClientConfiguration Build() { return new PlayGamesClientConfiguration(); }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum DataSource { ReadCacheOrNetwork }

    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    public enum SavedGameRequestStatus { Success, AuthenticationError }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        public class Builder
        {
            public SavedGameMetadataUpdate Build() { return new SavedGameMetadataUpdate(); }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
    }
}
