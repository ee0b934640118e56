// Stand-in for the Yubico OTP validation service (YubiCloud), verify protocol 2.0, for local runs and tests:
// GET /wsapi/2.0/verify?id=&otp=&nonce=[&h=][&timestamp=1] decrypts the OTP with the AES key held for its public id
// (keys.json), checks CRC, private id and counters (last seen kept in a state file) and signs its answer (HMAC-SHA1).
// `--make-otp <publicId> [counter session]` prints a valid OTP for a key in keys.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace YubiCloud;

public record KeyEntry(string AesKey, string PrivateId);

public record Settings(Dictionary<string, string> Clients, Dictionary<string, KeyEntry> Keys);

public class Program
{
    public static void Main(string[] args)
    {
        if (args is ["--make-otp", var publicId, ..])
        {
            var app = Build(args[2..].Where(a => a.StartsWith("--")).ToArray());
            var numbers = args[2..].Where(a => !a.StartsWith("--")).Select(int.Parse).ToArray();
            var key = app.Services.GetRequiredService<Settings>().Keys[publicId];
            var last = ReadState(app.Configuration["State"]!).GetValueOrDefault(publicId, [0, 0]);
            var counter = numbers.Length > 1 ? numbers[0] : last[0] + 1;
            var session = numbers.Length > 1 ? numbers[1] : 0;
            Console.WriteLine(YubiOtp.Create(publicId, Convert.FromHexString(key.AesKey), Convert.FromHexString(key.PrivateId), counter, session));
            return;
        }
        Build(args).Run();
    }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        // settings from the command line only: an appsettings.json beside it (tests) belongs to another program
        builder.Configuration.Sources.Clear();
        builder.Configuration.AddCommandLine(args);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:14331");
        var keysFile = builder.Configuration["Keys"] ?? Path.Combine(AppContext.BaseDirectory, "keys.json");
        builder.Configuration["State"] ??= Path.Combine(AppContext.BaseDirectory, "state.json");
        builder.Services.AddSingleton(JsonSerializer.Deserialize<Settings>(File.ReadAllText(keysFile))!);
        var app = builder.Build();
        var settings = app.Services.GetRequiredService<Settings>();
        var stateFile = app.Configuration["State"]!;

        app.MapGet("/wsapi/2.0/verify", (HttpRequest request) =>
        {
            var query = request.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
            var id = query.GetValueOrDefault("id");
            var otp = query.GetValueOrDefault("otp");
            var nonce = query.GetValueOrDefault("nonce");
            var apiKey = id == null ? null : settings.Clients.GetValueOrDefault(id);
            var answer = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["t"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z0'fff"),
            };
            if (otp != null) answer["otp"] = otp;
            if (nonce != null) answer["nonce"] = nonce;

            if (id == null || otp == null || nonce == null)
                answer["status"] = "MISSING_PARAMETER";
            else if (apiKey == null)
                answer["status"] = "NO_SUCH_CLIENT";
            else if (query.Remove("h", out var h) && h != Sign(apiKey, query))
                answer["status"] = "BAD_SIGNATURE";
            else
                answer["status"] = Check(otp, query.GetValueOrDefault("timestamp") == "1", answer);

            if (apiKey != null) answer["h"] = Sign(apiKey, answer.Where(x => x.Key != "h"));
            return Results.Text(string.Concat(answer.Select(x => $"{x.Key}={x.Value}\r\n")));
        });
        return app;

        string Check(string otp, bool withCounters, IDictionary<string, string> answer)
        {
            if (otp.Length is < 32 or > 48 || !settings.Keys.TryGetValue(otp[..^32], out var key))
                return "BAD_OTP";
            var fields = YubiOtp.Read(otp, Convert.FromHexString(key.AesKey));
            if (fields == null || !fields.PrivateId.SequenceEqual(Convert.FromHexString(key.PrivateId)))
                return "BAD_OTP";
            lock (settings)
            {
                var state = ReadState(stateFile);
                var last = state.GetValueOrDefault(otp[..^32], [0, 0]);
                if (fields.Counter < last[0] || fields.Counter == last[0] && fields.Session <= last[1])
                    return "REPLAYED_OTP";
                state[otp[..^32]] = [fields.Counter, fields.Session];
                File.WriteAllText(stateFile, JsonSerializer.Serialize(state));
            }
            if (withCounters)
            {
                answer["timestamp"] = fields.Timestamp.ToString();
                answer["sessioncounter"] = fields.Counter.ToString();
                answer["sessionuse"] = fields.Session.ToString();
            }
            // sl is fixed at 100 in this stub, and the sl and timeout request parameters are
            // ignored; the real service honours them and reports the share of its sync servers
            // that answered.
            answer["sl"] = "100";
            return "OK";
        }
    }

    // last seen [usage counter, session counter] per public id
    private static Dictionary<string, int[]> ReadState(string file) =>
        File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, int[]>>(File.ReadAllText(file))! : [];

    // base64 HMAC-SHA1 of the key=value pairs sorted by key, joined with '&'
    private static string Sign(string apiKey, IEnumerable<KeyValuePair<string, string>> values) =>
        Convert.ToBase64String(HMACSHA1.HashData(Convert.FromBase64String(apiKey),
            Encoding.UTF8.GetBytes(string.Join("&", values.OrderBy(x => x.Key, StringComparer.Ordinal).Select(x => $"{x.Key}={x.Value}")))));
}
