// Stand-in for the game's server. Not the real service: it serves the files of a folder (bind.json,
// zips, bundles, images) and records chips: GET /chip?type=&value=&user= answers JSON with the count
// of that user's chips of that type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

public class GameServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string folder;
    /// <summary>Each chip reported: type, value, user.</summary>
    public readonly List<string[]> chips = new List<string[]>();

    public GameServer(string folder, string url)
    {
        this.folder = folder;
        listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
        listener.Start();
        Accept();
    }

    private void Accept()
    {
        listener.BeginGetContext(ar => {
            HttpListenerContext context;
            try {
                context = listener.EndGetContext(ar);
            } catch (Exception) {
                return;
            }
            Accept();
            using (HttpListenerResponse res = context.Response) {
                byte[] body = Answer(context.Request, res);
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
            }
        }, null);
    }

    private byte[] Answer(HttpListenerRequest req, HttpListenerResponse res)
    {
        string path = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/');
        Console.Error.WriteLine("GameServer GET " + req.Url.PathAndQuery);
        if (path == "chip") {
            string type = req.QueryString["type"], user = req.QueryString["user"];
            int count;
            lock (chips) {
                chips.Add(new[] { type, req.QueryString["value"], user });
                count = chips.Count(c => c[0] == type && c[2] == user);
            }
            res.ContentType = "application/json";
            return Encoding.UTF8.GetBytes("{\"type\":\"" + type + "\",\"count\":" + count + "}");
        }
        string file = Path.GetFullPath(Path.Combine(folder, path));
        if (!File.Exists(file)) {
            res.StatusCode = 404;
            return Encoding.UTF8.GetBytes("not found");
        }
        return File.ReadAllBytes(file);
    }

    public void Dispose() { listener.Close(); }
}
