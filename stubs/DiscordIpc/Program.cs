// Stand-in for the Discord client's local IPC: listens on $XDG_RUNTIME_DIR/discord-ipc-0, answers
// the handshake with a READY dispatch, acknowledges each command and prints each activity it receives.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Mono.Unix;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Program
{
    const int Handshake = 0, Frame = 1, Close = 2, Ping = 3, Pong = 4;

    static void Main()
    {
        string folder = Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR") ?? Path.GetTempPath();
        string path = Path.Combine(folder, "discord-ipc-0");
        File.Delete(path);
        Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixEndPoint(path));
        listener.Listen(4);
        Console.WriteLine("Discord stand-in listening on " + path);
        while (true)
        {
            Socket client = listener.Accept();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(Socket client)
    {
        try
        {
            Answer(client);
        }
        catch (IOException)
        {
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e);
        }
    }

    static void Answer(Socket client)
    {
        using (NetworkStream stream = new NetworkStream(client, true))
        {
            while (Read(stream, out int opcode, out JObject payload))
            {
                switch (opcode)
                {
                    case Handshake:
                        Console.WriteLine("handshake " + payload["client_id"]);
                        // The READY reply always carries the same fixed user and configuration,
                        // and the handshake's client id and version are not checked; the real
                        // client answers with the signed-in user's own data.
                        Write(stream, Frame, new JObject
                        {
                            ["cmd"] = "DISPATCH",
                            ["evt"] = "READY",
                            ["data"] = new JObject
                            {
                                ["v"] = 1,
                                ["config"] = new JObject { ["cdn_host"] = "cdn.discordapp.com", ["api_endpoint"] = "//discord.com/api", ["environment"] = "production" },
                                ["user"] = new JObject { ["id"] = "1", ["username"] = "player", ["discriminator"] = "0", ["avatar"] = null }
                            }
                        });
                        break;
                    case Frame:
                        JToken activity = payload["args"]?["activity"];
                        if ((string)payload["cmd"] == "SET_ACTIVITY")
                            Console.WriteLine("activity " + (activity == null ? "null" : activity.ToString(Formatting.None)));
                        // Any command, known or not, gets a reply that echoes its cmd and nonce
                        // with the received activity as data, and no ERROR event is ever sent,
                        // unlike the real client.
                        Write(stream, Frame, new JObject { ["cmd"] = payload["cmd"], ["data"] = activity?.DeepClone(), ["evt"] = null, ["nonce"] = payload["nonce"] });
                        break;
                    case Ping:
                        Write(stream, Pong, payload);
                        break;
                    case Close:
                        return;
                }
            }
        }
    }

    static bool Read(Stream stream, out int opcode, out JObject payload)
    {
        opcode = 0;
        payload = null;
        byte[] header = new byte[8];
        if (!Fill(stream, header))
            return false;
        opcode = BitConverter.ToInt32(header, 0);
        byte[] body = new byte[BitConverter.ToInt32(header, 4)];
        if (!Fill(stream, body))
            return false;
        payload = JObject.Parse(Encoding.UTF8.GetString(body));
        return true;
    }

    static bool Fill(Stream stream, byte[] buffer)
    {
        for (int read = 0; read < buffer.Length;)
        {
            int count = stream.Read(buffer, read, buffer.Length - read);
            if (count <= 0)
                return false;
            read += count;
        }
        return true;
    }

    static void Write(Stream stream, int opcode, JObject payload)
    {
        byte[] body = Encoding.UTF8.GetBytes(payload.ToString(Formatting.None));
        stream.Write(BitConverter.GetBytes(opcode), 0, 4);
        stream.Write(BitConverter.GetBytes(body.Length), 0, 4);
        stream.Write(body, 0, body.Length);
        stream.Flush();
    }
}
