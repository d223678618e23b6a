/*
 * The host's part and no more: loads the stand-in game world, builds the named plugin class the
 * way its loader does, and runs the stand-in engine's frame loop (about 60 frames a second) until
 * standard input closes.
 *   dotnet run --project example -- PriroTiaMod
 */
string start = args.FirstOrDefault() ?? "PriroTiaMod";

StandIn.World.Load();
switch (start)
{
    case "PriroTiaMod":
        // BepInEx: the plugin is constructed, then Load.
        new PriroTia.PriroTiaMod().Load();
        break;
    default:
        Console.Error.WriteLine($"unknown start '{start}'");
        return 1;
}

bool open = true;
new Thread(() =>
{
    while (Console.ReadLine() != null) { }
    open = false;
}) { IsBackground = true }.Start();

while (open)
{
    StandIn.Engine.RunFrame();
    Thread.Sleep(16);
}
return 0;
