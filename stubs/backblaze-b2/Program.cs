// Stand-in for the Backblaze B2 native API (v2), which can't be had here: a small server on loopback with one account key
// (--KeyId, --Key) and one bucket (--Bucket) that keeps the files it is sent in a folder (--Data, one .bin and one .json
// per file version). It serves b2_authorize_account, b2_list_buckets, b2_list_file_names, b2_list_file_versions,
// b2_get_file_info, b2_get_upload_url + b2_upload_file, b2_start_large_file, b2_get_upload_part_url + b2_upload_part,
// b2_finish_large_file, b2_cancel_large_file, b2_delete_file_version, b2_download_file_by_id and /file/{bucket}/{name}, and
// answers errors as B2 does, with JSON {status, code, message}: 401 unauthorized for a wrong key, 401 bad_auth_token for an
// unknown token, 404 not_found / 400 file_not_present for a missing file, 400 bad_request for a SHA-1 that does not match.
// --RecommendedPartSize and --MinimumPartSize set the part sizes it tells clients (small ones drive large-file uploads).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Runs an in-memory and on-disk imitation of the B2 native API for one bucket, with each file
// version stored as a .bin body plus a .json FileRec. Records found in the data folder are loaded
// at startup, but tokens are not, so a restart invalidates every token clients hold. Large files
// go from a "start" record, through part files, to an "upload" record when finished.
var app = WebApplication.CreateSlimBuilder(args).Build();
var config = app.Configuration;
string keyId = config["KeyId"] ?? "b2-key-id", key = config["Key"] ?? "b2-key", bucketName = config["Bucket"] ?? "sqlbak-test";
const string accountId = "b2account", bucketId = "b2bucket";
var dataPath = Directory.CreateDirectory(config["Data"] ?? Path.Combine(Path.GetTempPath(), "backblaze-b2")).FullName;
var jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web);
// Tokens are never removed or expired, unlike B2, where authorization tokens last at most 24
// hours. Any token issued here is also accepted by every endpoint, including upload tokens on API
// calls, whereas B2 limits upload tokens to their upload URL.
var tokens = new ConcurrentDictionary<string, bool>();
var files = new ConcurrentDictionary<string, FileRec>(Directory.GetFiles(dataPath, "*.json")
	.Select(p => JsonSerializer.Deserialize<FileRec>(File.ReadAllText(p), jsonOptions)!).ToDictionary(f => f.FileId!));

IResult Error(int status, string code, string message) => Results.Json(new { status, code, message }, statusCode: status);
string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";
string NewToken()
{
	var token = Guid.NewGuid().ToString("N");
	tokens[token] = true;
	return token;
}
string BinPath(string fileId) => Path.Combine(dataPath, fileId + ".bin");
string PartsPath(string fileId) => Path.Combine(dataPath, fileId + ".parts");
string PartPath(string fileId, int partNumber) => Path.Combine(PartsPath(fileId), partNumber.ToString());
FileRec Save(FileRec file)
{
	File.WriteAllText(Path.Combine(dataPath, file.FileId + ".json"), JsonSerializer.Serialize(file, jsonOptions));
	return files[file.FileId!] = file;
}
void Remove(FileRec file)
{
	files.TryRemove(file.FileId!, out _);
	foreach (var path in new[] { BinPath(file.FileId!), Path.Combine(dataPath, file.FileId + ".json") }) File.Delete(path);
	if (Directory.Exists(PartsPath(file.FileId!))) Directory.Delete(PartsPath(file.FileId!), true);
}

// Reads the body into a file and returns its length and SHA-1, or an error when the SHA-1 differs from the one in the header.
async Task<(long Length, string Sha1, IResult? Error)> ReceiveAsync(HttpRequest request, string path)
{
	Directory.CreateDirectory(Path.GetDirectoryName(path)!);
	using var sha1 = SHA1.Create();
	await using (var target = File.Create(path))
	await using (var crypto = new CryptoStream(target, sha1, CryptoStreamMode.Write))
		await request.Body.CopyToAsync(crypto);
	var hash = Convert.ToHexStringLower(sha1.Hash!);
	var expected = request.Headers["X-Bz-Content-Sha1"].ToString();
	return (new FileInfo(path).Length, hash, expected is "do_not_verify" || expected.EndsWith(hash, StringComparison.OrdinalIgnoreCase)
		? null : Error(400, "bad_request", $"Checksum did not match data received: {expected} / {hash}"));
}

// A B2 call: an authorization token the server gave, a JSON body with the bucket (when the call names one).
void Api(string name, Func<JsonObject, HttpRequest, Task<IResult>> handle) => app.MapPost("/b2api/v2/" + name, async (HttpRequest request) =>
{
	if (!tokens.ContainsKey(request.Headers.Authorization.ToString()))
		return Error(401, "bad_auth_token", "Invalid authorization token");
	var body = await JsonNode.ParseAsync(request.Body) as JsonObject;
	if (body == null || body["bucketId"] is { } id && (string?)id != bucketId || body["accountId"] is { } account && (string?)account != accountId)
		return Error(400, "bad_request", "Invalid request body, bucketId or accountId");
	return await handle(body, request);
});

app.MapGet("/b2api/v2/b2_authorize_account", (HttpRequest request) =>
{
	var credentials = request.Headers.Authorization.ToString().Split(' ', 2);
	string? decoded = null;
	try { decoded = credentials[0] == "Basic" ? Encoding.UTF8.GetString(Convert.FromBase64String(credentials[1])) : null; } catch (FormatException) { }
	if (decoded != keyId + ":" + key)
		return Error(401, "unauthorized", "The applicationKeyId and/or the applicationKey are wrong.");
	return Results.Json(new
	{
		accountId, authorizationToken = NewToken(), apiUrl = BaseUrl(request), downloadUrl = BaseUrl(request),
		recommendedPartSize = int.Parse(config["RecommendedPartSize"] ?? "100000000"), absoluteMinimumPartSize = int.Parse(config["MinimumPartSize"] ?? "5000000"),
		allowed = new { bucketId, bucketName, namePrefix = (string?)null, capabilities = new[] { "listBuckets", "listFiles", "readFiles", "writeFiles", "deleteFiles" } },
	});
});

Api("b2_list_buckets", (body, _) => Task.FromResult(Results.Json(new
{
	buckets = ((string?)body["bucketName"] ?? bucketName) != bucketName ? [] : new[]
	{
		new { accountId, bucketId, bucketName, bucketType = "allPrivate", bucketInfo = new { }, corsRules = Array.Empty<object>(), lifecycleRules = Array.Empty<object>(), revision = 1 },
	},
})));

// File names (the newest upload of each) or all versions, under the prefix, sub-folders folded at the delimiter, a page at a time.
IResult List(JsonObject body, bool versions)
{
	string prefix = (string?)body["prefix"] ?? "", delimiter = (string?)body["delimiter"] ?? "";
	string? startName = (string?)body["startFileName"], startId = (string?)body["startFileId"];
	var entries = files.Values.Where(f => f.FileName.StartsWith(prefix, StringComparison.Ordinal) && (versions || f.Action == "upload"))
		.Where(f => versions || files.Values.All(o => o.FileName != f.FileName || o.Action != "upload" || o.UploadTimestamp <= f.UploadTimestamp))
		.Select(f => delimiter != "" && f.FileName.IndexOf(delimiter, prefix.Length, StringComparison.Ordinal) is var i and >= 0
			? new FileRec(accountId, bucketId, null, f.FileName[..(i + delimiter.Length)], "folder", 0, null, null, [], 0) : f)
		.DistinctBy(f => (f.FileName, f.FileId)).OrderBy(f => f.FileName, StringComparer.Ordinal).ThenByDescending(f => f.UploadTimestamp).ToList();
	var from = startName == null ? 0 : entries.FindIndex(f => string.CompareOrdinal(f.FileName, startName) > 0 || f.FileName == startName && (startId == null || f.FileId == startId));
	var count = Math.Clamp((int?)body["maxFileCount"] ?? 100, 1, 10000);
	var next = from < 0 ? null : entries.ElementAtOrDefault(from + count);
	return Results.Json(new { files = from < 0 ? [] : entries.Skip(from).Take(count), nextFileName = next?.FileName, nextFileId = versions ? next?.FileId : null }, jsonOptions);
}

Api("b2_list_file_names", (body, _) => Task.FromResult(List(body, false)));
Api("b2_list_file_versions", (body, _) => Task.FromResult(List(body, true)));

Api("b2_get_file_info", (body, _) => Task.FromResult(files.TryGetValue((string?)body["fileId"] ?? "", out var file)
	? Results.Json(file, jsonOptions) : Error(404, "not_found", $"File not present: {body["fileId"]}")));

Api("b2_delete_file_version", (body, _) =>
{
	if (!files.TryGetValue((string?)body["fileId"] ?? "", out var file) || file.FileName != (string?)body["fileName"])
		return Task.FromResult(Error(400, "file_not_present", $"File not present: {body["fileName"]} {body["fileId"]}"));
	Remove(file);
	return Task.FromResult(Results.Json(new { fileId = file.FileId, fileName = file.FileName }));
});

Api("b2_get_upload_url", (body, request) => Task.FromResult(Results.Json(new
{
	bucketId, uploadUrl = $"{BaseUrl(request)}/b2api/v2/b2_upload_file/{bucketId}", authorizationToken = NewToken(),
})));

app.MapPost("/b2api/v2/b2_upload_file/{bucket}", async (string bucket, HttpRequest request) =>
{
	if (!tokens.ContainsKey(request.Headers.Authorization.ToString()))
		return Error(401, "bad_auth_token", "Invalid authorization token");
	var fileName = Uri.UnescapeDataString(request.Headers["X-Bz-File-Name"].ToString());
	if (bucket != bucketId || fileName == "")
		return Error(400, "bad_request", "Invalid bucket or file name");
	var fileId = "4_z" + Guid.NewGuid().ToString("N");
	var (length, sha1, error) = await ReceiveAsync(request, BinPath(fileId));
	if (error != null)
	{
		File.Delete(BinPath(fileId));
		return error;
	}
	var fileInfo = request.Headers.Where(h => h.Key.StartsWith("X-Bz-Info-", StringComparison.OrdinalIgnoreCase))
		.ToDictionary(h => h.Key["X-Bz-Info-".Length..], h => Uri.UnescapeDataString(h.Value.ToString()));
	return Results.Json(Save(new FileRec(accountId, bucketId, fileId, fileName, "upload", length, sha1, request.ContentType ?? "b2/x-auto", fileInfo,
		DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())), jsonOptions);
});

Api("b2_start_large_file", (body, _) => Task.FromResult(Results.Json(Save(new FileRec(accountId, bucketId, "4_z" + Guid.NewGuid().ToString("N"),
	(string?)body["fileName"] ?? "", "start", 0, "none", (string?)body["contentType"] ?? "b2/x-auto",
	body["fileInfo"]?.Deserialize<Dictionary<string, string>>() ?? [], DateTimeOffset.UtcNow.ToUnixTimeMilliseconds())), jsonOptions)));

Api("b2_get_upload_part_url", (body, request) => Task.FromResult(files.TryGetValue((string?)body["fileId"] ?? "", out var file) && file.Action == "start"
	? Results.Json(new { fileId = file.FileId, uploadUrl = $"{BaseUrl(request)}/b2api/v2/b2_upload_part/{file.FileId}", authorizationToken = NewToken() })
	: Error(400, "bad_request", $"No unfinished large file: {body["fileId"]}")));

app.MapPost("/b2api/v2/b2_upload_part/{fileId}", async (string fileId, HttpRequest request) =>
{
	if (!tokens.ContainsKey(request.Headers.Authorization.ToString()))
		return Error(401, "bad_auth_token", "Invalid authorization token");
	if (!files.TryGetValue(fileId, out var file) || file.Action != "start" || !int.TryParse(request.Headers["X-Bz-Part-Number"], out var partNumber) || partNumber is < 1 or > 10000)
		return Error(400, "bad_request", "No unfinished large file, or an invalid part number");
	var (length, sha1, error) = await ReceiveAsync(request, PartPath(fileId, partNumber));
	return error ?? Results.Json(new { fileId, partNumber, contentLength = length, contentSha1 = sha1 });
});

Api("b2_finish_large_file", async (body, _) =>
{
	if (!files.TryGetValue((string?)body["fileId"] ?? "", out var file) || file.Action != "start")
		return Error(400, "bad_request", $"No unfinished large file: {body["fileId"]}");
	// Part sizes are not checked against absoluteMinimumPartSize here, unlike B2, which fails
	// b2_finish_large_file when any part but the last is below the minimum.
	var partSha1s = body["partSha1Array"]?.Deserialize<string[]>() ?? [];
	await using (var target = File.Create(BinPath(file.FileId!)))
		for (var partNumber = 1; partNumber <= partSha1s.Length; partNumber++)
		{
			var bytes = File.Exists(PartPath(file.FileId!, partNumber)) ? await File.ReadAllBytesAsync(PartPath(file.FileId!, partNumber)) : null;
			if (bytes == null || !Convert.ToHexStringLower(SHA1.HashData(bytes)).Equals(partSha1s[partNumber - 1], StringComparison.OrdinalIgnoreCase))
				return Error(400, "bad_request", $"Part {partNumber} is missing or its SHA-1 differs");
			await target.WriteAsync(bytes);
		}
	Directory.Delete(PartsPath(file.FileId!), true);
	return Results.Json(Save(file with { Action = "upload", ContentLength = new FileInfo(BinPath(file.FileId!)).Length }), jsonOptions);
});

Api("b2_cancel_large_file", (body, _) =>
{
	if (!files.TryGetValue((string?)body["fileId"] ?? "", out var file) || file.Action != "start")
		return Task.FromResult(Error(400, "bad_request", $"No unfinished large file: {body["fileId"]}"));
	Remove(file);
	return Task.FromResult(Results.Json(new { fileId = file.FileId, accountId, bucketId, fileName = file.FileName }));
});

// Downloads: by id (GET ?fileId= or POST {fileId}) and by name; a Range header gets its part (206).
async Task<IResult> DownloadAsync(HttpRequest request, FileRec? file)
{
	if (!tokens.ContainsKey(request.Headers.Authorization.ToString()))
		return Error(401, "bad_auth_token", "Invalid authorization token");
	if (file is not { Action: "upload" })
		return Error(404, "not_found", "File not present");
	// Only the name and SHA-1 headers are sent, and the content type is fixed to
	// application/octet-stream. B2 instead returns the stored content type along with
	// X-Bz-File-Id, X-Bz-Upload-Timestamp and the X-Bz-Info-* headers.
	request.HttpContext.Response.Headers["X-Bz-File-Name"] = Uri.EscapeDataString(file.FileName);
	request.HttpContext.Response.Headers["X-Bz-Content-Sha1"] = file.ContentSha1;
	return await Task.FromResult(Results.File(BinPath(file.FileId!), "application/octet-stream", enableRangeProcessing: true));
}

app.MapMethods("/b2api/v2/b2_download_file_by_id", ["GET", "POST"], async (HttpRequest request) =>
{
	var fileId = request.Query["fileId"].ToString();
	if (fileId == "" && HttpMethods.IsPost(request.Method))
		fileId = (string?)(await JsonNode.ParseAsync(request.Body))?["fileId"] ?? "";
	return await DownloadAsync(request, files.GetValueOrDefault(fileId));
});

app.MapGet("/file/{bucket}/{**fileName}", (string bucket, string fileName, HttpRequest request) => DownloadAsync(request, bucket != bucketName ? null
	: files.Values.Where(f => f.FileName == fileName && f.Action == "upload").MaxBy(f => f.UploadTimestamp)));

app.Run();

internal sealed record FileRec(string AccountId, string BucketId, string? FileId, string FileName, string Action, long ContentLength,
	string? ContentSha1, string? ContentType, Dictionary<string, string> FileInfo, long UploadTimestamp);
