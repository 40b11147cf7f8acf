using ColoringLuna.Config;
using UnityEngine;

namespace ColoringLuna
{
    public class StageModeButtonHandler : MonoBehaviour
    {
        /// <summary>
        /// Turns the stage list and the game to the other mode, with that mode's thumbnails.
        /// </summary>
        public void SwitchMode()
        {
            StageCanvasController stage = GameObject.Find("StageCanvas").GetComponent<StageCanvasController>();
            stage.stageMode = AppContext.gameMode = stage.stageMode == GameMode.Coloring ? GameMode.Custom : GameMode.Coloring;
            stage.SetGameStage();
        }
    }
}
