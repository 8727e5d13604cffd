// Stand-in for Slack incoming webhooks, which can't be had here: a small server on loopback that accepts webhook POSTs and
// answers as Slack does: 200 "ok"; 400 "invalid_payload" for a body that is not a valid message (a JSON object with a
// non-empty "text" or "blocks"); 404 "no_service" for a hook path it does not know. The known paths are given with
// --Hooks (comma-separated, e.g. /services/T0/B0/secret). It keeps the messages: a GET on a hook path returns them as a JSON array.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.CreateSlimBuilder(args).Build();
var hooks = (app.Configuration["Hooks"] ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
var kept = new ConcurrentDictionary<string, ConcurrentQueue<JsonNode>>();

app.MapPost("/{**path}", async (string path, HttpRequest request) =>
{
	if (!hooks.Contains("/" + path))
		return Results.Text("no_service", "text/plain", statusCode: StatusCodes.Status404NotFound);

	JsonNode? body;
	try
	{
		body = await JsonNode.ParseAsync(request.Body);
	}
	catch (JsonException)
	{
		body = null;
	}

	if (body is not JsonObject message
		|| !(message["text"] is JsonValue text && text.GetValueKind() == JsonValueKind.String && text.GetValue<string>() != string.Empty
			|| message["blocks"] is JsonArray { Count: > 0 }))
		return Results.Text("invalid_payload", "text/plain", statusCode: StatusCodes.Status400BadRequest);

	kept.GetOrAdd("/" + path, _ => new()).Enqueue(message);
	return Results.Text("ok", "text/plain");
});

app.MapGet("/{**path}", (string path) => Results.Json(kept.TryGetValue("/" + path, out var messages) ? messages.ToArray() : []));

app.Run();
