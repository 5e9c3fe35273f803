// Stand-in for the vendor's server (not the vendor's code), run on this machine at the --urls given.
// The licence endpoint always refuses, in the reply layout the add-in's EnablingManager reads:
// "CC;F;comment" with CC = "01" (not commercial, blocked), F = "0" (no new identifier asked).
// Start: dotnet run --project stubs/TorbeLorServer --urls http://127.0.0.1:5080
var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

app.MapGet("/api/licence", (HttpRequest request, ILogger<Program> logger) =>
{
    logger.LogInformation("Licence request for file '{File}' guid '{Guid}': refused",
        request.Query["file"].ToString(), request.Query["guid"].ToString());
    return Results.Text(Licence.BlockedReply, "text/plain; charset=utf-8");
});

app.MapSpreadsheets();

app.Run();

public static class Licence
{
    public const string BlockedReply =
        "01;0;Les outils et robots TorbeLor pour le fichier ##revitFileTitle## sont bloqués. \n\nSi vous " +
        "pensez que c'est une erreur, contactez nos services par mail à %%contact@vendor.example%% pour " +
        "justifier de la continuité de la licence pour ce projet.";
}

public partial class Program { }
