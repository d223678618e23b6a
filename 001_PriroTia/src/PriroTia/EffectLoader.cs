using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using PriroTia.Delegates.Effects;

namespace PriroTia;

/// <summary>
/// Finds every <see cref="EffectAttribute"/> class in this assembly and builds one instance of
/// each with (PriroTiaMod, NetworkClient). A code is matched exactly first; pattern codes are
/// tried after all exact codes, in loading order. Classes load in order of their full name, and
/// where two claim one code the first keeps it.
/// </summary>
public class EffectLoader
{
    public Dictionary<string, Effect> Effects { get; } = new();

    private readonly List<(Regex pattern, Effect effect)> m_patterns = new();

    public EffectLoader(PriroTiaMod mod, NetworkClient client)
    {
        IEnumerable<Type> types = typeof(EffectLoader).Assembly.GetTypes()
            .Where(t => !t.IsAbstract && typeof(Effect).IsAssignableFrom(t) && t.GetCustomAttributes<EffectAttribute>(false).Length > 0)
            .OrderBy(t => t.FullName, StringComparer.Ordinal);

        foreach (Type type in types)
        {
            Effect effect;
            try
            {
                effect = (Effect)Activator.CreateInstance(type, mod, client);
            }
            catch (Exception ex)
            {
                PriroTiaMod.mls.LogError($"Effect {type.FullName} could not be built: {ex.InnerException?.Message ?? ex.Message}");
                continue;
            }

            foreach (string id in effect.Attributes.SelectMany(a => a.IDs))
            {
                // Every code also stands for itself, so "Phoenix+Down" is found as written.
                if (EffectAttribute.IsPattern(id))
                    m_patterns.Add((new Regex($"^(?:{id})$", RegexOptions.Compiled), effect));
                if (!Effects.TryAdd(id, effect))
                    PriroTiaMod.mls.LogWarning($"Effect code '{id}' of {type.FullName} is already taken by {Effects[id].GetType().FullName}.");
            }
        }
        PriroTiaMod.mls.LogInfo($"Loaded {Effects.Count} effect codes and {m_patterns.Count} code patterns.");
    }

    public bool TryGetEffect(string code, out Effect effect)
    {
        effect = null;
        if (code == null) return false;
        if (Effects.TryGetValue(code, out effect)) return true;
        effect = m_patterns.FirstOrDefault(p => p.pattern.IsMatch(code)).effect;
        return effect != null;
    }
}
