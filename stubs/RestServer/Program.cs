// Stand-in for the product's REST server, which cannot be had here: only the calls that BrilaVan's
// services make, kept in memory. Mails are not sent: the links that they would hold are printed.
// Start: dotnet run --project stubs/RestServer -- --urls http://127.0.0.1:3000
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

var lists = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "lists.json")))!.AsObject();
var customers = new Dictionary<string, Customer>(StringComparer.OrdinalIgnoreCase);
var tokens = new Dictionary<string, Customer>();
var monitors = new Dictionary<string, (Customer Owner, JsonObject Data)>();
var files = new Dictionary<string, byte[]>();
var alerts = new List<JsonObject>();
var gate = new object();
const int TTL = 1209600;

IResult Error(int status, string message, string code) =>
    Results.Json(new { error = new { statusCode = status, message, code } }, statusCode: status);

Customer? LoggedIn(HttpRequest request)
{
    lock (gate)
    {
        return tokens.GetValueOrDefault(request.Query["access_token"].ToString());
    }
}

IResult NotLoggedIn() => Error(401, "Authorization required", "AUTHORIZATION_REQUIRED");

string Link(HttpRequest request, string path) => $"{request.Scheme}://{request.Host}{path}";

app.MapPost("/api/customers", async (HttpRequest request) =>
{
    var body = (await request.ReadFromJsonAsync<JsonObject>())!;
    string email = (string?)body["email"] ?? "", password = (string?)body["password"] ?? "";
    if (email == "" || password == "")
    {
        return Error(422, "An email and a password are needed", "INVALID_CUSTOMER");
    }
    lock (gate)
    {
        if (customers.ContainsKey(email))
        {
            return Error(422, $"The email {email} is already registered", "EMAIL_EXISTS");
        }
        var customer = new Customer((customers.Count + 1).ToString(), email, password);
        customers[email] = customer;
        Console.WriteLine($"Verification link for {email}: {Link(request, $"/api/customers/confirm?uid={customer.Id}&token={customer.VerificationToken}")}");
        return Results.Json(new { id = customer.Id, email });
    }
});

app.MapGet("/api/customers/confirm", (string uid, string token) =>
{
    lock (gate)
    {
        var customer = customers.Values.FirstOrDefault(c => c.Id == uid && c.VerificationToken == token);
        if (customer == null)
        {
            return Error(400, "Invalid verification link", "INVALID_TOKEN");
        }
        customer.Verified = true;
        return Results.Json(new { verified = true });
    }
});

app.MapPost("/api/customers/login", async (HttpRequest request) =>
{
    var body = (await request.ReadFromJsonAsync<JsonObject>())!;
    lock (gate)
    {
        if (!customers.TryGetValue((string?)body["email"] ?? "", out var customer) || customer.Password != (string?)body["password"])
        {
            return Error(401, "Wrong email or password", "LOGIN_FAILED");
        }
        if (!customer.Verified)
        {
            return Error(401, "The email has not been verified", "LOGIN_FAILED_EMAIL_NOT_VERIFIED");
        }
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = customer;
        return Results.Json(new { id = token, ttl = TTL, userId = customer.Id });
    }
});

app.MapPost("/api/customers/logout", (HttpRequest request) =>
{
    lock (gate)
    {
        return tokens.Remove(request.Query["access_token"].ToString()) ? Results.Json(new { }) : NotLoggedIn();
    }
});

app.MapPost("/api/customers/reset", async (HttpRequest request) =>
{
    var body = (await request.ReadFromJsonAsync<JsonObject>())!;
    lock (gate)
    {
        if (!customers.TryGetValue((string?)body["email"] ?? "", out var customer))
        {
            return Error(404, "Email not found", "EMAIL_NOT_FOUND");
        }
        customer.ResetToken = Guid.NewGuid().ToString("N");
        customer.ResetOpened = false;
        Console.WriteLine($"Password reset link for {customer.Email}: {Link(request, $"/api/customers/reset-confirm?uid={customer.Id}&token={customer.ResetToken}")}");
        return Results.Json(new { });
    }
});

app.MapGet("/api/customers/reset-confirm", (string uid, string token) =>
{
    lock (gate)
    {
        var customer = customers.Values.FirstOrDefault(c => c.Id == uid && c.ResetToken == token);
        if (customer == null)
        {
            return Error(400, "Invalid password reset link", "INVALID_TOKEN");
        }
        customer.ResetOpened = true;
        return Results.Json(new { reset = true });
    }
});

app.MapPost("/api/customers/reset-password", async (HttpRequest request) =>
{
    var body = (await request.ReadFromJsonAsync<JsonObject>())!;
    string password = (string?)body["password"] ?? "";
    lock (gate)
    {
        if (!customers.TryGetValue((string?)body["email"] ?? "", out var customer) || !customer.ResetOpened)
        {
            return Error(401, "No password reset link was opened", "RESET_NOT_ALLOWED");
        }
        if (password == "")
        {
            return Error(422, "A password is needed", "INVALID_PASSWORD");
        }
        customer.Password = password;
        customer.ResetOpened = false;
        customer.ResetToken = null;
        return Results.Json(new { });
    }
});

app.MapPost("/api/monitors", async (HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    var monitor = (await request.ReadFromJsonAsync<JsonObject>())!;
    lock (gate)
    {
        monitor["id"] = "m" + (monitors.Count + 1);
        monitor["customerId"] = customer.Id;
        monitor["enabledAlertTypes"] ??= new JsonArray();
        monitor["enabledObjectTypes"] ??= new JsonArray();
        monitors[(string)monitor["id"]!] = (customer, monitor);
        return Results.Json(monitor);
    }
});

app.MapMethods("/api/monitors/{id}", new[] { "PATCH" }, async (string id, HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    var changes = (await request.ReadFromJsonAsync<JsonObject>())!;
    lock (gate)
    {
        if (!monitors.TryGetValue(id, out var monitor) || monitor.Owner != customer)
        {
            return Error(404, $"Unknown monitor {id}", "MODEL_NOT_FOUND");
        }
        foreach (var (name, value) in changes.ToList())
        {
            if (name != "id" && name != "customerId" && value != null)
            {
                monitor.Data[name] = value.DeepClone();
            }
        }
        return Results.Json(monitor.Data);
    }
});

app.MapGet("/api/monitors/{id}", (string id, HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    lock (gate)
    {
        return monitors.TryGetValue(id, out var monitor) && monitor.Owner == customer
            ? Results.Json(monitor.Data)
            : Error(404, $"Unknown monitor {id}", "MODEL_NOT_FOUND");
    }
});

// alerttypes, objecttypes and carriers
app.MapGet("/api/{list}", (string list, HttpRequest request) =>
{
    if (LoggedIn(request) == null)
    {
        return NotLoggedIn();
    }
    return lists.TryGetPropertyValue(list, out var rows) ? Results.Json(rows) : Error(404, $"Unknown list {list}", "NOT_FOUND");
});

app.MapPost("/api/containers/{userId}/upload", async (string userId, HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    if (customer.Id != userId)
    {
        return Error(403, "Not the customer's container", "ACCESS_DENIED");
    }
    var form = await request.ReadFormAsync();
    var urls = new Dictionary<string, string>();
    foreach (var file in form.Files)
    {
        using var data = new MemoryStream();
        await file.CopyToAsync(data);
        string name = Path.GetFileName(file.FileName);
        lock (gate)
        {
            files[userId + "/" + name] = data.ToArray();
        }
        urls[file.Name] = Link(request, $"/api/containers/{userId}/download/{Uri.EscapeDataString(name)}");
    }
    return Results.Json(urls);
});

app.MapGet("/api/containers/{userId}/download/{name}", (string userId, string name, HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    lock (gate)
    {
        return customer.Id == userId && files.TryGetValue(userId + "/" + name, out var data)
            ? Results.Bytes(data, "application/octet-stream")
            : Error(404, $"Unknown file {name}", "NOT_FOUND");
    }
});

app.MapPost("/api/alerts", async (HttpRequest request) =>
{
    var customer = LoggedIn(request);
    if (customer == null)
    {
        return NotLoggedIn();
    }
    var alert = (await request.ReadFromJsonAsync<JsonObject>())!;
    lock (gate)
    {
        alert["id"] = "a" + (alerts.Count + 1);
        alert["customerId"] = customer.Id;
        alerts.Add(alert);
        Console.WriteLine(alert.ToJsonString());
        return Results.Json(alert);
    }
});

app.Run();

class Customer(string id, string email, string password)
{
    public string Id { get; } = id;
    public string Email { get; } = email;
    public string Password { get; set; } = password;
    public string VerificationToken { get; } = Guid.NewGuid().ToString("N");
    public bool Verified { get; set; }
    public string? ResetToken { get; set; }
    public bool ResetOpened { get; set; }
}
