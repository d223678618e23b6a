using System.Collections.Generic;
using UnityEngine;

namespace PriroTia;

/// <summary>
/// The HeroController game's running totals per viewer, which its currency effects' static
/// constructors hand over, and the stop of a coroutine that its knockback started on the component
/// that Load adds.
/// </summary>
public partial class PriroTiaMod
{
    public static Dictionary<string, int> geoCumulativeAmounts;
    public static Dictionary<string, int> shellShardCumulativeAmounts;
    public static Dictionary<string, int> silkCumulativeAmounts;

    public void StopCoroutine(Coroutine routine) => m_frameDriver.StopCoroutine(routine);
}
