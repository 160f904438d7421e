// Stand-in for After Effects with the Zalbevan service plug-in loaded in it; not After Effects. Its
// process is named AfterFX, so the plug-in takes it for a running After Effects. It listens on
// 127.0.0.1, writes its port into the communication file in the plug-in data folder, prints every
// message the plug-in sends, and answers the language request and the panel-list request; it answers
// nothing else. A typed line "event <text>" is sent to the plug-in's listener; "quit" ends it.
//   AfterFX [--language <language>] [--panels <file of panel lines>]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

using Zalbevan.AfterEffectsPlugin;

var language = AfterEffectsUtils.AdobeLanguageIdentifiers.En;
String panelFile = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--language")
    {
        language = args[i + 1];
    }
    else if (args[i] == "--panels")
    {
        panelFile = args[i + 1];
    }
}

// The plug-in data folder of the host under the user's local application data.
var dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Zalbevan", "PluginData", "AfterEffects");
Directory.CreateDirectory(dataDirectory);
var communicationFile = Path.Combine(dataDirectory, AfterEffectsConstants.CommunicationFilename);

var listener = new TcpListener(IPAddress.Loopback, 0);
listener.Start();
var port = ((IPEndPoint)listener.LocalEndpoint).Port;
File.WriteAllText(communicationFile, port.ToString());
AppDomain.CurrentDomain.ProcessExit += (sender, e) => File.Delete(communicationFile);
Console.WriteLine($"AfterFX: listening on 127.0.0.1:{port}");

_ = Task.Run(() =>
{
    while (true)
    {
        var client = listener.AcceptTcpClient();
        Console.WriteLine("AfterFX: plug-in connected");
        _ = Task.Run(() => Serve(client));
    }
});

String line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (line.StartsWith("event "))
    {
        SendEvent(line.Substring(6));
    }
}

void Serve(TcpClient client)
{
    var buffer = new Byte[4096];
    var received = "";
    using (client)
    {
        var stream = client.GetStream();
        Int32 count;
        while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
        {
            received += Encoding.UTF8.GetString(buffer, 0, count);
            Int32 end;
            while ((end = received.IndexOf(AfterEffectsConstants.CommandDelimiter, StringComparison.Ordinal)) >= 0)
            {
                var message = received.Substring(0, end);
                received = received.Substring(end + AfterEffectsConstants.CommandDelimiter.Length);
                Console.WriteLine($"AfterFX: received {message}");

                var reply = message == AfterEffectsConstants.Command.EvtScriptLanguage ? language
                    : message == AfterEffectsConstants.Command.PanelInfoList ? (panelFile == null ? "" : String.Join(AfterEffectsConstants.PanelInfoLineSeparator, File.ReadAllLines(panelFile)))
                    : null;
                if (reply != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(reply + AfterEffectsConstants.CommandDelimiter);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }
    }

    Console.WriteLine("AfterFX: plug-in disconnected");
}

// Events go to the plug-in's listener, framed "<length>:<payload>", one connection each.
void SendEvent(String text)
{
    try
    {
        var agentPort = Int32.Parse(File.ReadAllText(Path.Combine(dataDirectory, "After_Effects_Agent_Port")));
        using (var client = new TcpClient())
        {
            client.Connect(IPAddress.Loopback, agentPort);
            var payload = Encoding.UTF8.GetBytes(text);
            client.GetStream().Write(Encoding.UTF8.GetBytes($"{payload.Length}:").Concat(payload).ToArray());
        }

        Console.WriteLine($"AfterFX: event sent to port {agentPort}");
    }
    catch (Exception ex)
    {
        Console.WriteLine($"AfterFX: event not sent ({ex.Message})");
    }
}
