using System;
using System.Collections;
using UnityEngine;

namespace ColoringLuna
{
    public static class NetworkUtils
    {
        /// <summary>
        /// Reports whether the device can reach the network.
        /// </summary>
        public static IEnumerator checkInternetConnection(Action<bool> action)
        {
            action(Application.internetReachability != NetworkReachability.NotReachable);
            yield break;
        }
    }
}
