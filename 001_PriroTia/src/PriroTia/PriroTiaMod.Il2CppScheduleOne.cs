namespace PriroTia;

/// <summary>The mod's version, as the phone app shows it.</summary>
public partial class PriroTiaMod
{
    public string Version => modVersion;
}
