// Stand-in for the Last.fm web API 2.0 server: one account, the four methods the game calls,
// signatures checked, a blank profile image of its own; each call is printed.
// Usage: LastFmServer.exe PORT API_KEY API_SECRET USERNAME PASSWORD
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

static class Program
{
    static string root, apiKey, secret, account, password;
    static readonly string[] hidden = { "method", "password", "api_key", "api_sig", "sk", "format" };

    static readonly byte[] avatar = Convert.FromBase64String(
        "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

    static void Main(string[] args)
    {
        root = "http://127.0.0.1:" + args[0] + "/";
        apiKey = args[1];
        secret = args[2];
        account = args[3];
        password = args[4];

        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(root);
        listener.Start();
        Console.WriteLine("Last.fm stand-in listening on " + root + "2.0/");

        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            try
            {
                Serve(context);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
            }
            context.Response.Close();
        }
    }

    static void Serve(HttpListenerContext context)
    {
        if (context.Request.Url.AbsolutePath == "/avatar.png")
        {
            Console.WriteLine("avatar.png");
            context.Response.ContentType = "image/png";
            context.Response.OutputStream.Write(avatar, 0, avatar.Length);
            return;
        }

        NameValueCollection query = context.Request.QueryString;
        if (context.Request.HttpMethod == "POST")
            query = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
        Dictionary<string, string> p = query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
        Console.WriteLine(p.GetValueOrDefault("method") + " " +
            string.Join(" ", p.Where(kv => !hidden.Contains(kv.Key)).OrderBy(kv => kv.Key).Select(kv => kv.Key + "=" + kv.Value)));

        JObject answer = Answer(p);
        context.Response.StatusCode = answer["error"] == null ? 200 : 403;
        context.Response.ContentType = "application/json";
        byte[] body = Encoding.UTF8.GetBytes(answer.ToString());
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    static JObject Answer(Dictionary<string, string> p)
    {
        if (p.GetValueOrDefault("api_key") != apiKey)
            return Error(10, "Invalid API key - You must be granted a valid key by last.fm");
        if (p.GetValueOrDefault("api_sig") != Signature(p))
            return Error(13, "Invalid method signature supplied");

        switch (p.GetValueOrDefault("method"))
        {
            case "auth.getMobileSession":
                if (p.GetValueOrDefault("username") != account || p.GetValueOrDefault("password") != password)
                    return Error(4, "Authentication Failed - You do not have permissions to access the service");
                return new JObject { ["session"] = new JObject { ["name"] = account, ["key"] = SessionKey(), ["subscriber"] = 0 } };
            case "user.getInfo":
                if (p.GetValueOrDefault("user") != account)
                    return Error(6, "User not found");
                // Only the name and two image entries are returned here, the small one empty;
                // Last.fm's user.getInfo also gives fields such as playcount, country and the
                // profile url.
                return new JObject
                {
                    ["user"] = new JObject
                    {
                        ["name"] = account,
                        ["image"] = new JArray(new JObject { ["size"] = "small", ["#text"] = "" },
                            new JObject { ["size"] = "extralarge", ["#text"] = root + "avatar.png" })
                    }
                };
            case "track.updateNowPlaying":
            case "track.scrobble":
                if (p.GetValueOrDefault("sk") != SessionKey())
                    return Error(9, "Invalid session key - Please re-authenticate");
                // Only a single track is accepted here. Last.fm's track.scrobble also takes a
                // batch with indexed parameters such as artist[0] and timestamp[0], which this
                // check answers with error 6.
                if (string.IsNullOrEmpty(p.GetValueOrDefault("artist")) || string.IsNullOrEmpty(p.GetValueOrDefault("track"))
                    || (p["method"] == "track.scrobble" && !long.TryParse(p.GetValueOrDefault("timestamp"), out _)))
                    return Error(6, "Invalid parameters - Your request is missing a required parameter");
                JObject track = new JObject { ["artist"] = p["artist"], ["track"] = p["track"], ["album"] = p.GetValueOrDefault("album") ?? "" };
                if (p["method"] == "track.updateNowPlaying")
                    return new JObject { ["nowplaying"] = track };
                track["timestamp"] = p["timestamp"];
                return new JObject
                {
                    ["scrobbles"] = new JObject
                    {
                        ["@attr"] = new JObject { ["accepted"] = 1, ["ignored"] = 0 },
                        ["scrobble"] = track
                    }
                };
            default:
                return Error(3, "Invalid Method - No method with that name in this package");
        }
    }

    static JObject Error(int code, string message)
    {
        return new JObject { ["error"] = code, ["message"] = message };
    }

    static string SessionKey()
    {
        return Md5(account + password + secret);
    }

    static string Signature(Dictionary<string, string> p)
    {
        return Md5(string.Concat(p.Where(kv => kv.Key != "format" && kv.Key != "callback" && kv.Key != "api_sig")
            .OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => kv.Key + kv.Value)) + secret);
    }

    static string Md5(string text)
    {
        using (MD5 md5 = MD5.Create())
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
    }

    static string GetValueOrDefault(this Dictionary<string, string> p, string key)
    {
        return p.TryGetValue(key, out string value) ? value : null;
    }
}
