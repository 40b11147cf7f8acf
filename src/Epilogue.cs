using UnityEngine;

namespace ColoringLuna
{
    /// <summary>
    /// The prologue's and the epilogue's canvas.
    /// </summary>
    public class Epilogue : MonoBehaviour
    {
        public void Show()
        {
            GetComponent<Canvas>().enabled = true;
        }
    }
}
