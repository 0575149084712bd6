// The app's web services stand-in (the real servers cannot be had here): news, live events and
// adverts filtered by category and language from the JSON files of a data folder, news and live
// events a page at a time with continuation tokens, and the analytics and contact posts stored in
// that folder. Dates in the files may be given relative to now ("now-3h", "now+1d"); they are
// worked out on each request.
//   dotnet Services.dll --urls http://127.0.0.1:5080 [--data FOLDER] [--page-size N]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.ClearProviders();
var app = builder.Build();
string dataFolder = Path.GetFullPath(app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "data"));
int pageSize = int.Parse(app.Configuration["page-size"] ?? "5");
var storeLock = new object();

JsonNode Load(string file) => Resolve(JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, file))));

// Every "now±N[dhm]..." string becomes that moment, in UTC.
JsonNode Resolve(JsonNode node)
{
    if (node is JsonObject obj)
        foreach (var key in obj.Select(p => p.Key).ToList())
            obj[key] = Resolve(obj[key]?.DeepClone());
    else if (node is JsonArray array)
        for (int i = 0; i < array.Count; i++)
            array[i] = Resolve(array[i]?.DeepClone());
    else if (node is JsonValue value && value.TryGetValue<string>(out var text) && Regex.IsMatch(text, @"^now([+-]\d+[dhm])*$"))
    {
        var moment = DateTime.UtcNow;
        foreach (Match part in Regex.Matches(text, @"([+-]\d+)([dhm])"))
        {
            int amount = int.Parse(part.Groups[1].Value, CultureInfo.InvariantCulture);
            moment = part.Groups[2].Value == "d" ? moment.AddDays(amount) : part.Groups[2].Value == "h" ? moment.AddHours(amount) : moment.AddMinutes(amount);
        }
        return JsonValue.Create(moment.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
    }
    return node;
}

HashSet<string> List(HttpRequest request, string name) =>
    new HashSet<string>(request.Query[name].ToString().Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

DateTime Date(JsonNode item, string name) =>
    DateTime.Parse(item[name]?.GetValue<string>() ?? "", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);

// The items of a file whose category and language are asked for, newest first, one page from the
// continuation token on.
IResult Page(HttpRequest request, string file, Func<JsonNode, bool> keep)
{
    var categories = List(request, "categories");
    var languages = List(request, "languages");
    var items = Load(file).AsArray()
        .Where(x => categories.Contains(x["category"]?.GetValue<string>() ?? "") && languages.Contains(x["language"]?.GetValue<string>() ?? "") && keep(x))
        .OrderByDescending(x => Date(x, "date")).ThenBy(x => x["RowKey"]?.GetValue<string>())
        .ToList();
    string from = request.Query["nextRowKey"];
    int start = string.IsNullOrEmpty(from) ? 0 : items.FindIndex(x => x["RowKey"]?.GetValue<string>() == from);
    if (start < 0)
        return Results.BadRequest(new { error = "unknown continuation token" });
    var result = new JsonObject { ["items"] = new JsonArray(items.Skip(start).Take(pageSize).Select(x => x.DeepClone()).ToArray()) };
    if (start + pageSize < items.Count)
    {
        result["nextPartitionKey"] = items[start + pageSize]["category"]?.GetValue<string>();
        result["nextRowKey"] = items[start + pageSize]["RowKey"]?.GetValue<string>();
    }
    return Results.Text(result.ToJsonString(), "application/json");
}

app.MapGet("/api/v1/feeds", (HttpRequest request) =>
{
    string lastDate = request.Query["lastDate"];
    var after = string.IsNullOrEmpty(lastDate) ? DateTime.MinValue
        : DateTime.Parse(lastDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
    return Page(request, "news.json", x => Date(x, "date") > after);
});

app.MapGet("/api/v1/live", (HttpRequest request) => Page(request, "live.json", x => true));

// An advert goes to the users of any of its categories and languages (all, when it names none).
app.MapGet("/api/v1/advertising", (HttpRequest request) =>
{
    var categories = List(request, "categories");
    var languages = List(request, "languages");
    bool Targets(JsonNode ad, string name, HashSet<string> asked) =>
        ad[name] is not JsonArray wanted || wanted.Count == 0 || wanted.Any(x => asked.Contains(x.GetValue<string>()));
    var ads = Load("advertising.json").AsObject();
    var items = new JsonObject();
    foreach (var kind in new[] { "AdvertisingPost", "Modal", "ModalNews" })
        items[kind] = new JsonArray((ads[kind]?.AsArray() ?? new JsonArray())
            .Where(ad => Targets(ad, "categories", categories) && Targets(ad, "languages", languages))
            .Select(ad => ad.DeepClone()).ToArray());
    return Results.Text(new JsonObject { ["Items"] = items }.ToJsonString(), "application/json");
});

IResult Store(string name, JsonNode body)
{
    string line = body.ToJsonString();
    lock (storeLock)
        File.AppendAllText(Path.Combine(dataFolder, name + ".jsonl"), line + Environment.NewLine);
    Console.WriteLine(name + ": " + line);
    return Results.Ok();
}

async System.Threading.Tasks.Task<JsonNode> Body(HttpRequest request) => JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());

app.MapPost("/api/v1/analytics", async (HttpRequest request) => Store("analytics", await Body(request)));

app.MapPost("/api/v1/contactus", async (HttpRequest request) =>
{
    var body = await Body(request);
    string Field(string name) => body?.AsObject().FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();
    if (string.IsNullOrWhiteSpace(Field("Email")) || string.IsNullOrWhiteSpace(Field("Message")))
        return Results.BadRequest(new { error = "an email and a message are needed" });
    return Store("contactus", body);
});

Console.WriteLine("services stand-in on " + app.Configuration["urls"] + " over " + dataFolder);
app.Run();
