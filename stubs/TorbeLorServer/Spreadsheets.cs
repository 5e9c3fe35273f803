// Stand-in for the vendor's spreadsheet service (not the real server). Sheets are created from a
// template id under a name, reset (rows cleared, same id), filled with rows, read back and shown as a
// plain HTML page where a cell can be edited. Each sheet is one JSON file in the folder given by the
// setting "SpreadsheetsFolder" (configuration, environment variable or command line).
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Every endpoint reads a sheet, changes it and writes it back while holding Gate, so two requests
/// never interleave on the same file. An id that is missing, does not match IdPattern or has no
/// file gives 404, and so does a reset of such an id. In create mode, existingTemplateId must name
/// a sheet already in the folder for its columns to be copied; otherwise the new sheet has no
/// columns. A cell edit whose row equals the row count appends a row, and its reply redirects to
/// the HTML page.
/// </summary>
public static class Spreadsheets
{
    private static readonly object Gate = new object();
    private static readonly JsonSerializerOptions Json = new JsonSerializerOptions { WriteIndented = true };
    private static readonly Regex IdPattern = new Regex("^[A-Za-z0-9_-]{1,64}$");

    public sealed class Sheet
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string TemplateId { get; set; } = "";
        public List<string> Columns { get; set; } = new List<string>();
        public List<Dictionary<string, string>> Rows { get; set; } = new List<Dictionary<string, string>>();
        public DateTime Created { get; set; }
        public DateTime Updated { get; set; }
    }

    public static void MapSpreadsheets(this WebApplication app)
    {
        var folder = app.Configuration["SpreadsheetsFolder"];
        if (string.IsNullOrWhiteSpace(folder))
            folder = Path.Combine(Path.GetTempPath(), "torbelor-spreadsheets");
        Directory.CreateDirectory(folder);

        // mode=create: a new sheet named customName with the columns of the template (when the
        // template is a sheet of this store); mode=reset: the rows of existingSprSheetId are cleared.
        app.MapGet("/spreadsheets/template", (string mode, string customName, string existingTemplateId, string existingSprSheetId) =>
        {
            lock (Gate)
            {
                if (mode == "reset")
                {
                    var sheet = Load(folder, existingSprSheetId);
                    if (sheet == null) return Results.NotFound("Feuille introuvable");
                    sheet.Rows.Clear();
                    Save(folder, sheet);
                    return Results.Text(sheet.Id);
                }
                if (mode == "create")
                {
                    var template = Load(folder, existingTemplateId);
                    var sheet = new Sheet
                    {
                        Id = Guid.NewGuid().ToString("N"),
                        Name = string.IsNullOrWhiteSpace(customName) ? "Sans nom" : customName,
                        TemplateId = existingTemplateId ?? "",
                        Columns = template?.Columns.ToList() ?? new List<string>(),
                        Created = DateTime.UtcNow
                    };
                    Save(folder, sheet);
                    return Results.Text(sheet.Id);
                }
                return Results.BadRequest("Mode inconnu");
            }
        });

        // The rows replace the sheet's rows; new columns are appended after the known ones.
        app.MapPost("/spreadsheets/{id}/rows", async (string id, HttpRequest request) =>
        {
            JsonNode body;
            try { body = await JsonNode.ParseAsync(request.Body); }
            catch (JsonException) { return Results.BadRequest("JSON invalide"); }
            if (body is not JsonArray array) return Results.BadRequest("Un tableau JSON est attendu");
            lock (Gate)
            {
                var sheet = Load(folder, id);
                if (sheet == null) return Results.NotFound("Feuille introuvable");
                sheet.Rows = array.OfType<JsonObject>()
                    .Select(o => o.ToDictionary(p => p.Key, p => CellText(p.Value))).ToList();
                foreach (var column in sheet.Rows.SelectMany(r => r.Keys))
                    if (!sheet.Columns.Contains(column)) sheet.Columns.Add(column);
                Save(folder, sheet);
                return Results.Json(new { Guid = sheet.Id, FileName = sheet.Name }, Json);
            }
        });

        app.MapGet("/spreadsheets/{id}", (string id) =>
        {
            lock (Gate)
            {
                var sheet = Load(folder, id);
                return sheet == null ? Results.NotFound("Feuille introuvable") : Results.Json(sheet, Json);
            }
        });

        // One cell edited, as a user does in the sheet; a new column name adds the column.
        app.MapPost("/spreadsheets/{id}/cell", async (string id, HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (Gate)
            {
                var sheet = Load(folder, id);
                if (sheet == null) return Results.NotFound("Feuille introuvable");
                string column = form["column"];
                if (!int.TryParse(form["row"], out var row) || row < 0 || row > sheet.Rows.Count || string.IsNullOrWhiteSpace(column))
                    return Results.BadRequest("Ligne ou colonne invalide");
                if (row == sheet.Rows.Count) sheet.Rows.Add(new Dictionary<string, string>());
                sheet.Rows[row][column] = form["value"].ToString();
                if (!sheet.Columns.Contains(column)) sheet.Columns.Add(column);
                Save(folder, sheet);
                return Results.Redirect($"/spreadsheets/d/{sheet.Id}", false, false);
            }
        }).DisableAntiforgery();

        app.MapGet("/spreadsheets/d/{id}", (string id) =>
        {
            Sheet sheet;
            lock (Gate) sheet = Load(folder, id);
            if (sheet == null) return Results.NotFound("Feuille introuvable");
            return Results.Content(Page(sheet), "text/html; charset=utf-8");
        });
    }

    private static string CellText(JsonNode node) =>
        node == null ? "" : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();

    private static string PathOf(string folder, string id) => Path.Combine(folder, id + ".json");

    private static Sheet Load(string folder, string id)
    {
        if (string.IsNullOrEmpty(id) || !IdPattern.IsMatch(id)) return null;
        var path = PathOf(folder, id);
        return File.Exists(path) ? JsonSerializer.Deserialize<Sheet>(File.ReadAllText(path)) : null;
    }

    private static void Save(string folder, Sheet sheet)
    {
        sheet.Updated = DateTime.UtcNow;
        File.WriteAllText(PathOf(folder, sheet.Id), JsonSerializer.Serialize(sheet, Json));
    }

    private static string Page(Sheet sheet)
    {
        string E(string s) => WebUtility.HtmlEncode(s ?? "");
        var html = new StringBuilder();
        html.Append($"<!DOCTYPE html><html lang=\"fr\"><head><meta charset=\"utf-8\"><title>{E(sheet.Name)}</title></head><body>");
        html.Append($"<h1>{E(sheet.Name)}</h1><p>Id : {E(sheet.Id)} &middot; modèle : {E(sheet.TemplateId)} &middot; mise à jour : {sheet.Updated:yyyy-MM-dd HH:mm} UTC</p>");
        html.Append("<table border=\"1\" cellpadding=\"3\"><tr><th>#</th>");
        foreach (var c in sheet.Columns) html.Append($"<th>{E(c)}</th>");
        html.Append("</tr>");
        for (var i = 0; i < sheet.Rows.Count; i++)
        {
            html.Append($"<tr><td>{i}</td>");
            foreach (var c in sheet.Columns) html.Append($"<td>{E(sheet.Rows[i].GetValueOrDefault(c))}</td>");
            html.Append("</tr>");
        }
        html.Append("</table><h2>Modifier une cellule</h2>");
        html.Append($"<form method=\"post\" action=\"/spreadsheets/{E(sheet.Id)}/cell\">Ligne (# ; {sheet.Rows.Count} ajoute une ligne) <input name=\"row\" size=\"4\"> ");
        html.Append("Colonne <input name=\"column\"> Valeur <input name=\"value\"> <button type=\"submit\">Enregistrer</button></form>");
        html.Append("</body></html>");
        return html.ToString();
    }
}
