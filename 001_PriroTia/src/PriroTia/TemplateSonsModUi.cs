using SonsSdk;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PriroTia
{
    /// <summary>
    /// Settings UI hook, called once when the SDK is ready.
    /// </summary>
    public class TemplateSonsModUi
    {
        public static void Create()
        {
        }
    }
}
