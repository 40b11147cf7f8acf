using System.IO;
using ColoringLuna.Config;
using GameDataType;
using UnityEngine;
using UnityEngine.UI;

namespace ColoringLuna
{
    public class StageCanvasController : MonoBehaviour
    {
        /// <summary>
        /// The mode whose thumbnails the stage list shows.
        /// </summary>
        public GameMode stageMode;

        /// <summary>
        /// Shows stageMode's thumbnail files in the stage list, one image a game.
        /// </summary>
        public void SetGameStage()
        {
            GameData data = GameHelper.gameData;
            string name = stageMode == GameMode.Coloring ? "coloring/" + data.ThumbnailName.Coloring : "custom/" + data.ThumbnailName.Custom;
            RawImage[] images = GameObject.Find("StageContent").GetComponentsInChildren<RawImage>();
            for (int i = 0; i < data.Games.Length; i++)
            {
                ImageConversion.LoadImage((Texture2D)images[i].texture,
                    File.ReadAllBytes(Application.persistentDataPath + "/" + name + "_" + i + ".png"));
            }
        }
    }
}
