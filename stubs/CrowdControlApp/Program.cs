/*
 * Stand-in for the Crowd Control app. Listens on 127.0.0.1:51337 (--port N changes it) for the
 * mod. Each line typed on standard input, "code [seconds] [viewer]", is sent as an effect request
 * with the next id; "stop <id>" asks to stop a timed effect. Every message the mod sends is
 * printed on its own line.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using ConnectorLib.JSON;
using Newtonsoft.Json;

int port = 51337;
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--port") port = int.Parse(args[i + 1]);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");

NetworkStream stream = null;
object gate = new();
uint nextId = 1;

new Thread(() =>
{
    while (true)
    {
        TcpClient client = listener.AcceptTcpClient();
        lock (gate) stream = client.GetStream();
        Console.WriteLine("mod connected");
        var message = new List<byte>();
        var buffer = new byte[4096];
        try
        {
            int read;
            while ((read = client.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] != 0) { message.Add(buffer[i]); continue; }
                    Console.WriteLine(Encoding.UTF8.GetString(message.ToArray()));
                    message.Clear();
                }
        }
        catch (IOException) { }
        Console.WriteLine("mod disconnected");
    }
}) { IsBackground = true }.Start();

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    EffectRequest request = words[0] == "stop" && words.Length > 1
        ? new EffectRequest { type = RequestType.Stop, id = uint.Parse(words[1]) }
        : new EffectRequest
        {
            type = RequestType.Start,
            id = nextId++,
            code = words[0],
            duration = words.Length > 1 && double.TryParse(words[1], out double seconds) ? (long)(seconds * 1000) : null,
            viewer = words.Length > 2 ? words[2] : "viewer",
        };
    byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
    lock (gate)
    {
        if (stream == null) { Console.WriteLine("no mod connected"); continue; }
        try
        {
            stream.Write(json);
            stream.WriteByte(0);
            Console.WriteLine($"sent {request.code ?? "stop"} as id {request.id}");
        }
        catch (IOException) { Console.WriteLine("no mod connected"); }
    }
}
