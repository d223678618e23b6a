namespace PriroTia.Delegates.Effects;

/// <summary>Whom an effect reaches: the player running the mod, or everyone in the session.</summary>
public enum EffectScope
{
    LocalPlayer,
    Everyone
}
