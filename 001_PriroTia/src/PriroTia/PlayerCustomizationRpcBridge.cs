/*
 * Calls PlayerCustomization's change, reset and clear-category RPCs through MethodInfo lookups
 * made once, when the class is first used. Each wrapper throws InvalidOperationException rather
 * than invoking a null MethodInfo.
 */
using System;
using System.Reflection;

namespace PriroTia;

/// <summary>
/// <see cref="PlayerCustomization.RpcChangeCustomization"/> / reset / clear are non-public instance methods on the component,
/// so they are invoked through reflection.
/// </summary>
internal static class PlayerCustomizationRpcBridge
{
    /// <summary>
    /// Each lookup searches only non-public instance methods by exact name. A missing name leaves
    /// the field null, while an overloaded name would make GetMethod throw during type
    /// initialization.
    /// </summary>
    private static readonly MethodInfo MiRpcChangeCustomization = typeof(PlayerCustomization).GetMethod(
        "RpcChangeCustomization",
        BindingFlags.Instance | BindingFlags.NonPublic);

    private static readonly MethodInfo MiRpcResetCustomization = typeof(PlayerCustomization).GetMethod(
        "RpcResetCustomization",
        BindingFlags.Instance | BindingFlags.NonPublic);

    private static readonly MethodInfo MiRpcClearCategory = typeof(PlayerCustomization).GetMethod(
        "RpcClearCategory",
        BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// True only when all three methods were found. Callers can check it once instead of catching
    /// the exception from each wrapper.
    /// </summary>
    internal static bool IsSupported =>
        MiRpcChangeCustomization != null
        && MiRpcResetCustomization != null
        && MiRpcClearCategory != null;

    internal static void RpcChangeCustomization(PlayerCustomization pc, int cosmeticId, bool shouldSave)
    {
        if (MiRpcChangeCustomization == null)
        {
            throw new InvalidOperationException("RpcChangeCustomization not found on PlayerCustomization.");
        }

        // Arguments are boxed in declaration order, int then bool. Exceptions thrown inside the
        // RPC arrive wrapped in TargetInvocationException.
        MiRpcChangeCustomization.Invoke(pc, new object[] { cosmeticId, shouldSave });
    }

    internal static void RpcResetCustomization(PlayerCustomization pc)
    {
        if (MiRpcResetCustomization == null)
        {
            throw new InvalidOperationException("RpcResetCustomization not found on PlayerCustomization.");
        }

        // The empty array matches a parameterless target. Passing any argument would cause a
        // parameter count error.
        MiRpcResetCustomization.Invoke(pc, Array.Empty<object>());
    }

    internal static void RpcClearCategory(PlayerCustomization pc, CosmeticType category)
    {
        if (MiRpcClearCategory == null)
        {
            throw new InvalidOperationException("RpcClearCategory not found on PlayerCustomization.");
        }

        MiRpcClearCategory.Invoke(pc, new object[] { category });
    }
}
