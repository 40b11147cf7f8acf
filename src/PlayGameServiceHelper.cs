using System;
using GooglePlayGames;

namespace ColoringLuna
{
    public static class PlayGameServiceHelper
    {
        /// <summary>
        /// Starts the Play Games plug-in and signs in; reports whether sign-in succeeded.
        /// </summary>
        public static void Init(Action<bool> callback)
        {
            PlayGamesPlatform.Activate().Authenticate(callback);
        }
    }
}
