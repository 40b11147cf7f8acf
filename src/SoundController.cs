using System.Linq;
using GameDataType;
using UnityEngine;

namespace ColoringLuna
{
    /// <summary>
    /// Plays the background music that the settings choose through the AudioSource on its object:
    /// SelectedBgm when it is on, else the first track that is on, and nothing when sound is off.
    /// </summary>
    public class SoundController : MonoBehaviour
    {
        private void Start()
        {
            Refresh(true);
        }

        public void Stop()
        {
            GetComponent<AudioSource>().Stop();
        }

        /// <summary>
        /// restart plays the track from its start even when it is already playing.
        /// </summary>
        public void Refresh(bool restart)
        {
            Settings settings = GameHelper.gameData.Settings;
            string track = settings.Bgm.Where(kv => kv.Value).Select(kv => kv.Key)
                .OrderBy(name => name != settings.SelectedBgm).FirstOrDefault();
            AudioSource source = GetComponent<AudioSource>();
            if (!settings.Sound || track == null)
            {
                source.Stop();
            }
            else if (restart || !source.isPlaying || source.clip.name != track)
            {
                source.clip = Resources.Load<AudioClip>("Sounds/" + track);
                source.Play();
            }
        }

        /// <summary>
        /// After the toggle of track bgm changed; the playing track goes on when it is still chosen.
        /// </summary>
        public void Refresh(string bgm)
        {
            Refresh(false);
        }
    }
}
