/*
 * Shows the how-to-play screen by enabling the Canvas on its own object.
 */
using UnityEngine;

namespace ColoringLuna
{
    public class HowToPlay : MonoBehaviour
    {
        public void Show()
        {
            GetComponent<Canvas>().enabled = true;
        }
    }
}
