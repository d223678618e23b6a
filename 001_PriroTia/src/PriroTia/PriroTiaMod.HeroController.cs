using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// The HeroController game's running totals per viewer, which its currency effects' static
/// constructors hand over, and the coroutines that its effects and the prefab loader start on
/// the component that Load adds.
/// </summary>
public partial class PriroTiaMod
{
    public static Dictionary<string, int> geoCumulativeAmounts;
    public static Dictionary<string, int> shellShardCumulativeAmounts;
    public static Dictionary<string, int> silkCumulativeAmounts;

    private MonoBehaviour m_frameDriver;

    public Coroutine StartCoroutine(IEnumerator routine) => m_frameDriver.StartCoroutine(routine);

    public void StopCoroutine(Coroutine routine) => m_frameDriver.StopCoroutine(routine);
}
