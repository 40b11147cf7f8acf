using UnityEngine;
using UnityEngine.UI;

namespace ColoringLuna
{
    /// <summary>
    /// A scene's view of the games: one image a game.
    /// </summary>
    public abstract class ViewController : MonoBehaviour
    {
        /// <summary>
        /// Loads the game data, records the scene and makes the thumbnail cache, one entry a game.
        /// </summary>
        protected void StartScene(string scene)
        {
            GameHelper.LoadGameData();
            AppContext.currentScene = scene;
            AppContext.thumbnails = new Texture2D[GameHelper.gameData.Games.Length];
        }

        /// <summary>
        /// Shows the cached thumbnails in the view's images.
        /// </summary>
        public void RefreshView()
        {
            RawImage[] images = GetComponentsInChildren<RawImage>();
            for (int i = 0; i < AppContext.thumbnails.Length; i++)
            {
                images[i].texture = AppContext.thumbnails[i];
            }
        }
    }
}
