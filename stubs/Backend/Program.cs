// Replacement for the local HTTP service that src/Api.cs talks to (not the real service): a small
// server on 127.0.0.1:3333 that keeps its tables in memory. groups, recipes, pieces, skills and the
// first whitelist come from seed.json; posted logs and whitelist registrations and deaths are stored
// and returned by the GETs. Start: dotnet run --project stubs/Backend
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Backend;

public class BackendServer : IDisposable
{
    public const string Prefix = "http://127.0.0.1:3333/";

    private readonly HttpListener _listener = new HttpListener();
    private readonly Dictionary<string, JsonArray> _tables = new Dictionary<string, JsonArray>();
    private readonly object _gate = new object();

    public BackendServer(string seedPath)
    {
        var seed = JsonNode.Parse(File.ReadAllText(seedPath))!.AsObject();
        foreach (var table in new[] { "whitelist", "groups", "recipes", "pieces", "skills", "logs" })
            _tables[table] = seed[table]?.DeepClone().AsArray() ?? new JsonArray();
        _listener.Prefixes.Add(Prefix);
    }

    public BackendServer Start()
    {
        _listener.Start();
        Task.Run(Serve);
        return this;
    }

    public void Dispose() => _listener.Close();

    /// <summary>A copy of one table, as the GET for it would answer.</summary>
    public JsonArray Table(string name)
    {
        lock (_gate) return _tables[name].DeepClone().AsArray();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            Handle(context);
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        string path = request.Url!.AbsolutePath.Trim('/');
        int status = 200;
        string body;
        try
        {
            string input = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (_gate) body = Route(request.HttpMethod, path, input, ref status);
        }
        catch (Exception ex)
        {
            status = 400;
            body = new JsonObject { ["error"] = ex.Message }.ToJsonString();
        }
        Console.WriteLine($"{request.HttpMethod} /{path} -> {status}");
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private string Route(string method, string path, string input, ref int status)
    {
        switch (method, path)
        {
            case ("GET", "whitelist"):
            case ("GET", "groups"):
            case ("GET", "recipes"):
            case ("GET", "pieces"):
            case ("GET", "skills"):
            case ("GET", "logs"):
                return _tables[path].ToJsonString();
            case ("POST", "logs/add"):
                _tables["logs"].Add(JsonNode.Parse(input)!.AsObject());
                return "{}";
            case ("POST", "whitelist/new"):
                return Register(JsonNode.Parse(input)!.AsObject()).ToJsonString();
            case ("POST", "whitelist/dead"):
                return MarkDead(JsonNode.Parse(input)!.AsObject(), ref status);
            default:
                status = 404;
                return new JsonObject { ["error"] = $"no {method} /{path}" }.ToJsonString();
        }
    }

    /// <summary>The character's entry stops being new; a character not yet listed is added.</summary>
    private JsonObject Register(JsonObject registration)
    {
        string steamid = (string)registration["steamid"]!;
        string charName = (string)registration["charName"]!;
        var entry = Find(steamid, charName);
        if (entry == null)
        {
            entry = new JsonObject { ["steamid"] = steamid, ["charactername"] = charName, ["permadeath"] = false, ["season"] = "", ["admincharacter"] = 0 };
            _tables["whitelist"].Add(entry);
        }
        entry["pid"] = (int)registration["pid"]!;
        entry["cid"] = (int)registration["cid"]!;
        entry["isnew"] = false;
        return entry;
    }

    private string MarkDead(JsonObject deadplayer, ref int status)
    {
        var entry = Find((string)deadplayer["steamid"]!, (string)deadplayer["charactername"]!);
        if (entry == null)
        {
            status = 404;
            return new JsonObject { ["error"] = "not on the whitelist" }.ToJsonString();
        }
        entry["permadeath"] = true;
        return entry.ToJsonString();
    }

    private JsonObject? Find(string steamid, string charactername) =>
        _tables["whitelist"].OfType<JsonObject>().FirstOrDefault(w =>
            (string?)w["steamid"] == steamid && (string?)w["charactername"] == charactername);

    public static void Main(string[] args)
    {
        string seed = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json");
        using var server = new BackendServer(seed).Start();
        Console.WriteLine($"Backend listening on {Prefix} (seed {seed}); Enter or end of input stops it.");
        Console.ReadLine();
        if (Console.IsInputRedirected) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
    }
}
