using System;
using System.Linq;
using PriroTia.Common;

namespace PriroTia.Delegates.Effects;

/// <summary>
/// Names the codes an <see cref="Effect"/> class answers. A code with regular-expression
/// characters (other than a plain dot) is a pattern such as "giant_.*". A duration in seconds
/// makes the effect timed; conflicts (or groups) name codes and groups that may not run beside it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class EffectAttribute : Attribute
{
    public string[] IDs { get; }

    /// <summary>Seconds; 0 is an instant effect.</summary>
    public float Duration { get; set; }

    /// <summary>The duration when the request names none.</summary>
    public SITimeSpan DefaultDuration => new(Duration);

    /// <summary>The request's own duration is taken over the default one.</summary>
    public bool CustomDuration { get; set; }

    public string[] Conflicts { get; set; } = [];

    /// <summary>A second request for the same code waits while one runs.</summary>
    public bool Unstacked { get; set; }

    public EffectAttribute(params string[] ids) => IDs = ids;

    public EffectAttribute(string id, bool customDuration) : this([id], customDuration) { }

    public EffectAttribute(string[] ids, bool customDuration)
    {
        IDs = ids;
        CustomDuration = customDuration;
    }

    public EffectAttribute(string id, float duration, bool customDuration = false) : this([id], duration, customDuration) { }

    public EffectAttribute(string[] ids, float duration, bool customDuration = false)
    {
        IDs = ids;
        Duration = duration;
        CustomDuration = customDuration;
    }

    public EffectAttribute(string id, float duration, params string[] conflicts) : this([id], duration, conflicts) { }

    public EffectAttribute(string[] ids, float duration = 0f, params string[] groups)
    {
        IDs = ids;
        Duration = duration;
        Conflicts = groups ?? [];
    }

    internal static bool IsPattern(string id) => id.IndexOfAny(['*', '+', '?', '[', '(', '|', '^', '$', '\\', '{']) >= 0;
}
