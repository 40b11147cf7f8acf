// Stand-in for the Google Play Games plug-in: sign-in and saved games. The player is signed in unless
// signedIn is set false; saved games are files in savedGamesFolder, and one never written reads empty.
// A write that the file system refuses reports InternalError.
using System;
using System.IO;
using GooglePlayGames.BasicApi.SavedGame;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static bool signedIn = true;
        public static string savedGamesFolder;

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public SavedGameClient SavedGame { get; } = new SavedGameClient();

        /// <summary>
        /// Returns the single instance without making it Unity's Social.Active, which the plug-in's
        /// Activate does.
        /// </summary>
        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        /// <summary>
        /// Calls back at once with the signedIn flag, unlike the plug-in, which calls back later,
        /// once sign-in has finished.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            callback(signedIn);
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    public enum SavedGameRequestStatus
    {
        Success,
        AuthenticationError,
        InternalError
    }

    public interface ISavedGameMetadata
    {
        string Filename { get; }
    }

    public class SavedGameClient
    {
        private class Metadata : ISavedGameMetadata
        {
            public string Filename { get; set; }
        }

        public void Open(string filename, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            callback(Status, PlayGamesPlatform.signedIn ? new Metadata { Filename = filename } : null);
        }

        public void Commit(ISavedGameMetadata game, byte[] data, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameRequestStatus status = Status;
            if (PlayGamesPlatform.signedIn)
            {
                try
                {
                    Directory.CreateDirectory(PlayGamesPlatform.savedGamesFolder);
                    File.WriteAllBytes(PathOf(game), data);
                }
                catch (IOException)
                {
                    status = SavedGameRequestStatus.InternalError;
                }
            }

            callback(status, game);
        }

        public void ReadBinaryData(ISavedGameMetadata game, Action<SavedGameRequestStatus, byte[]> callback)
        {
            if (!PlayGamesPlatform.signedIn)
            {
                callback(Status, null);
            }
            else
            {
                callback(Status, File.Exists(PathOf(game)) ? File.ReadAllBytes(PathOf(game)) : new byte[0]);
            }
        }

        private static SavedGameRequestStatus Status
        {
            get { return PlayGamesPlatform.signedIn ? SavedGameRequestStatus.Success : SavedGameRequestStatus.AuthenticationError; }
        }

        private static string PathOf(ISavedGameMetadata game)
        {
            return Path.Combine(PlayGamesPlatform.savedGamesFolder, game.Filename);
        }
    }
}
