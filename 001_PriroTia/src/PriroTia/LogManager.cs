using System;
using UnityEngine;

namespace PriroTia
{
    public class LogManager
    {
        /// <summary>
        /// Every message carries the same prefix so mod output can be filtered from the game log.
        /// </summary>
        public void Error(Exception e) => Debug.LogError((object) ("[PriroTia] " + e));

        public void Warning(string msg) => Debug.LogWarning((object) ("[PriroTia] " + msg));

        public void Msg(string msg) => Debug.Log((object) ("[PriroTia] " + msg));

        public void Error(string msg) => Debug.LogError((object) ("[PriroTia] " + msg));
    }
}
