using UnityEngine;

namespace ColoringLuna
{
    /// <summary>
    /// The dialog shown while data syncs, with its progress bar.
    /// </summary>
    public class SyncAlert : MonoBehaviour
    {
        /// <summary>
        /// The progress bar's fill, 0 to 1.
        /// </summary>
        public float progress;

        public void Show()
        {
            GetComponent<Canvas>().enabled = true;
        }

        public void Hide()
        {
            GetComponent<Canvas>().enabled = false;
        }

        public void StartProgress()
        {
            progress = 0f;
        }

        public void Progress(float value)
        {
            progress = value;
        }
    }
}
