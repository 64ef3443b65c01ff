using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// The web server. Beatmap archives come from one folder; scores and comments are kept in memory.
/// Addresses (those of the game's EndpointUrls, and those the game builds on its own):
/// - GET web/search?u=&amp;h=&amp;m=&amp;q=: the archives whose names contain every word of q, as
///   a count line and a line per archive, "set id|file name|artist|title|creator|size"; the set id
///   is the number the file name starts with, else the archive's place in the sorted list.
/// - GET d/{set id}: that archive.
/// - GET web/maps/{file name}: a file of that name in the folder.
/// - POST web/submit: a score, as form fields; kept, answered "ok".
/// - POST Comments/send: with a "mybo" field, a comment (fields b beatmap id, target, c time,
///   mybo text, u user); without, the comments of beatmap b, a line each, "time\ttarget\tuser\ttext".
/// - GET web/marked-sets, web/replay-request: answered empty (nothing marked, nothing to say).
/// - GET pages/...: the pages the game opens in a browser, a line of text each.
/// Anything else (avatars, package and torrent downloads) is 404, which the game handles as
/// missing.
/// </summary>
internal class WebServer
{
    private readonly string beatmapFolder;
    private readonly List<NameValueCollection> scores = new List<NameValueCollection>();
    private readonly Dictionary<string, List<string>> comments = new Dictionary<string, List<string>>();

    internal WebServer(string beatmapFolder)
    {
        this.beatmapFolder = beatmapFolder;
    }

    internal void Start(int port)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }

    private void Serve(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string path = Uri.UnescapeDataString(request.Url.AbsolutePath.TrimStart('/'));
        NameValueCollection query = request.QueryString;
        try
        {
            if (path == "web/search")
                Reply(context, Search(query["q"] ?? string.Empty));
            else if (path.StartsWith("d/"))
                ReplyFile(context, FindArchive(path.Substring(2)));
            else if (path.StartsWith("web/maps/"))
                ReplyFile(context, FindFile(path.Substring(9)));
            else if (path == "web/submit")
                Reply(context, Submit(ReadForm(request)));
            else if (path == "Comments/send")
                Reply(context, Comments(ReadForm(request)));
            else if (path == "web/marked-sets" || path == "web/replay-request")
                Reply(context, string.Empty);
            else if (path.StartsWith("pages/"))
                Reply(context, "This page stands in for /" + path + "; the stand-in server has no pages.");
            else
                ReplyFile(context, null);
        }
        catch (Exception e)
        {
            Program.Log("Web request /" + path + " failed: " + e.Message);
            context.Response.Abort();
        }
    }

    private string Search(string text)
    {
        string[] words = text.Split(new[] { ' ', '+' }, StringSplitOptions.RemoveEmptyEntries);
        StringBuilder lines = new StringBuilder();
        int count = 0;
        List<string> archives = Archives();
        for (int i = 0; i < archives.Count; i++)
        {
            string name = Path.GetFileName(archives[i]);
            if (!Array.TrueForAll(words, word => name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0))
                continue;
            Match parts = Regex.Match(Path.GetFileNameWithoutExtension(name), @"^(\d*)\s*(?:(.*?) - )?(.*?)(?: \((.*)\))?$");
            string artist = parts.Groups[2].Value;
            string title = parts.Groups[3].Value;
            string creator = parts.Groups[4].Value;
            lines.Append('\n').Append(string.Join("|", SetId(archives, i), name, artist, title, creator, new FileInfo(archives[i]).Length));
            count++;
        }
        return count + lines.ToString();
    }

    private string Submit(NameValueCollection score)
    {
        lock (scores)
            scores.Add(score);
        Program.Log("Score submitted by " + score["u"] + " on " + (score["c"] ?? score["b"] ?? "a beatmap") + ".");
        return "ok";
    }

    private string Comments(NameValueCollection form)
    {
        lock (comments)
        {
            string text = form["mybo"];
            if (text != null)
            {
                CommentsOf(form["b"]).Add(string.Join("\t", form["c"], form["target"], form["u"], text.Replace('\t', ' ').Replace('\n', ' ')));
                return "ok";
            }
            return string.Join("\n", CommentsOf(form["b"]));
        }
    }

    private List<string> CommentsOf(string beatmapId)
    {
        List<string> list;
        if (!comments.TryGetValue(beatmapId ?? string.Empty, out list))
            comments[beatmapId ?? string.Empty] = list = new List<string>();
        return list;
    }

    private List<string> Archives()
    {
        List<string> archives = new List<string>();
        if (Directory.Exists(beatmapFolder))
        {
            foreach (string file in Directory.GetFiles(beatmapFolder))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (extension == ".osz" || extension == ".osz2")
                    archives.Add(file);
            }
        }
        archives.Sort(StringComparer.OrdinalIgnoreCase);
        return archives;
    }

    private static int SetId(List<string> archives, int index)
    {
        Match number = Regex.Match(Path.GetFileName(archives[index]), @"^\d+");
        int id;
        return number.Success && int.TryParse(number.Value, out id) ? id : index + 1;
    }

    private string FindArchive(string setId)
    {
        List<string> archives = Archives();
        for (int i = 0; i < archives.Count; i++)
        {
            if (SetId(archives, i).ToString() == setId)
                return archives[i];
        }
        return null;
    }

    private string FindFile(string name)
    {
        if (name.Length == 0 || name != Path.GetFileName(name))
            return null;
        string file = Path.Combine(beatmapFolder, name);
        return File.Exists(file) ? file : null;
    }

    private static NameValueCollection ReadForm(HttpListenerRequest request)
    {
        NameValueCollection form = new NameValueCollection(request.QueryString);
        if (!request.HasEntityBody)
            return form;
        string body;
        using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        foreach (string pair in body.Split('&'))
        {
            if (pair.Length == 0)
                continue;
            int equals = pair.IndexOf('=');
            string key = equals < 0 ? pair : pair.Substring(0, equals);
            string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
            form[Decode(key)] = Decode(value);
        }
        return form;
    }

    private static string Decode(string text)
    {
        return Uri.UnescapeDataString(text.Replace('+', ' '));
    }

    private static void Reply(HttpListenerContext context, string text)
    {
        byte[] body = Encoding.UTF8.GetBytes(text);
        context.Response.ContentType = "text/plain; charset=utf-8";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private static void ReplyFile(HttpListenerContext context, string file)
    {
        if (file == null)
        {
            context.Response.StatusCode = 404;
            context.Response.Close();
            return;
        }
        byte[] body = File.ReadAllBytes(file);
        context.Response.ContentType = "application/octet-stream";
        context.Response.AddHeader("Content-Disposition", "attachment; filename=\"" + Path.GetFileName(file) + "\"");
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }
}
