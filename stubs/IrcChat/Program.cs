/*
 * Stand-in for Twitch chat's IRC server. Listens on 127.0.0.1:6667 (--port N changes it) for the
 * mod's anonymous, read-only login. Each line typed on standard input, "name [badge,badge] message"
 * (the bracketed badges may be left out), is sent to the joined channel as a PRIVMSG with the
 * display-name and badges tags. Every line the mod sends is printed.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = 6667;
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--port") port = int.Parse(args[i + 1]);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"listening on 127.0.0.1:{port}");

object gate = new();
StreamWriter writer = null;
string channel = null;

new Thread(() =>
{
    while (true)
    {
        TcpClient client = listener.AcceptTcpClient();
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.UTF8);
        var mine = new StreamWriter(stream, new UTF8Encoding(false)) { NewLine = "\r\n", AutoFlush = true };
        string nick = "";
        lock (gate) (writer, channel) = (mine, null);
        Console.WriteLine("mod connected");
        try
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Console.WriteLine("> " + line);
                string[] words = line.Split(' ', 2);
                string argument = words.Length > 1 ? words[1] : "";
                lock (gate)
                    switch (words[0])
                    {
                        case "CAP": mine.WriteLine(":tmi.twitch.tv CAP * ACK :twitch.tv/tags"); break;
                        case "NICK": nick = argument; mine.WriteLine($":tmi.twitch.tv 001 {argument} :Welcome, GLHF!"); break;
                        case "PING": mine.WriteLine(":tmi.twitch.tv PONG tmi.twitch.tv"); break;
                        case "JOIN": channel = argument.TrimStart('#'); mine.WriteLine($":{nick}!{nick}@{nick}.tmi.twitch.tv JOIN #{channel}"); break;
                        case "PART": channel = null; break;
                    }
            }
        }
        catch (IOException) { }
        lock (gate) if (writer == mine) (writer, channel) = (null, null);
        Console.WriteLine("mod disconnected");
    }
}) { IsBackground = true }.Start();

string typed;
while ((typed = Console.ReadLine()) != null)
{
    string[] words = typed.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length < 2) continue;
    string name = words[0], text = words[1], badges = "";
    if (text.StartsWith('[') && text.IndexOf(']') is > 0 and int close)
        (badges, text) = (string.Join(',', text[1..close].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(b => b + "/1")), text[(close + 1)..].TrimStart());
    string login = name.ToLowerInvariant();
    lock (gate)
    {
        if (writer == null || channel == null) { Console.WriteLine("no channel joined yet"); continue; }
        writer.WriteLine($"@badges={badges};display-name={name} :{login}!{login}@{login}.tmi.twitch.tv PRIVMSG #{channel} :{text}");
    }
}
