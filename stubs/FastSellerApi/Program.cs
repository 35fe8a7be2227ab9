// Stand-in for the Fast Seller portal's upload API, for running and testing the program on a
// machine that cannot reach the portal. It takes the stock CSV as the part "file" of a
// multipart/form-data POST with the secret key in the header "Authentication". A known key: the
// file is kept in the folder and the reply is JSON with that key's clientId, the file's name and its
// number of lines. An unknown or missing key: 401, nothing kept.
//
// Usage: FastSellerApi <url, such as http://127.0.0.1:5080> <folder> <key>=<clientId> [...]
var clients = args.Skip(2).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
var folder = Directory.CreateDirectory(args[1]).FullName;
var app = WebApplication.Create();

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    if (!clients.TryGetValue(request.Headers["Authentication"].ToString(), out var clientId))
        return Results.Unauthorized();
    var file = (await request.ReadFormAsync()).Files.GetFile("file");
    if (file == null)
        return Results.BadRequest("The part \"file\" is missing.");
    var name = Path.GetFileName(file.FileName);
    var path = Path.Combine(folder, name);
    using (var stream = File.Create(path))
        await file.CopyToAsync(stream);
    return Results.Json(new { clientId, file = name, lines = File.ReadAllLines(path).Length });
});

app.Run(args[0]);
