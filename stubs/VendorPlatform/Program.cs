// Stand-in for the ValnoRio vendor's platform API: POST /api/lm/open answers the values that the
// readings file (setting Readings: sn -> values) holds for an sn, for the cert it was started with (setting Cert).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

WebApplication app = WebApplication.CreateBuilder(args).Build();
Dictionary<string, JsonElement> readings = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(app.Configuration["Readings"]));

app.MapPost("/api/lm/open", (OpenRequest request) =>
    request.Cert == app.Configuration["Cert"] && readings.TryGetValue(request.Sn ?? "", out JsonElement data)
        ? Results.Json(new { success = true, code = 0, message = "ok", data })
        : Results.Json(new { success = false, code = 1, message = "wrong cert or unknown sn", data = (object)null }));
app.Run();

record OpenRequest(string Cert, string Sn);
