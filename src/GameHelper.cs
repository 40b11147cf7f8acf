using System;
using System.IO;
using System.Text;
using GameDataType;
using GooglePlayGames;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

namespace ColoringLuna
{
    public static class GameHelper
    {
        public static GameData gameData;

        public static void WriteJsonData(string path, string json)
        {
            File.WriteAllText(path, json);
        }

        /// <summary>
        /// Reads the game data file, or the default game data under Resources until that file exists,
        /// and makes the thumbnails' folders beside it.
        /// </summary>
        public static void LoadGameData()
        {
            string path = Application.persistentDataPath + "/" + AppContext.gameDataPath;
            gameData = GameData.FromJson(File.Exists(path) ? File.ReadAllText(path) : Resources.Load<TextAsset>("GameData").text);
            Directory.CreateDirectory(Application.persistentDataPath + "/coloring");
            Directory.CreateDirectory(Application.persistentDataPath + "/custom");
        }

        /// <summary>
        /// Writes the JSON to the saved game named after the file.
        /// </summary>
        public static void WriteCloudData(string path, string json, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            SavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
            savedGame.Open(Path.GetFileName(path), (status, game) =>
            {
                if (status != SavedGameRequestStatus.Success)
                {
                    callback(status, game);
                    return;
                }

                savedGame.Commit(game, Encoding.UTF8.GetBytes(json), callback);
            });
        }

        /// <summary>
        /// Reads the saved game of the game data file. The bytes are null when the read failed and
        /// empty when nothing was saved.
        /// </summary>
        public static void LoadCloudGameData(Action<string, SavedGameRequestStatus, byte[]> callback)
        {
            string filename = Path.GetFileName(AppContext.gameDataPath);
            SavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
            savedGame.Open(filename, (status, game) =>
            {
                if (status != SavedGameRequestStatus.Success)
                {
                    callback(filename, status, null);
                    return;
                }

                savedGame.ReadBinaryData(game, (readStatus, bytes) => callback(filename, readStatus, bytes));
            });
        }
    }
}
