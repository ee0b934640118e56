// Stand-in for SQL Server used for local runs and tests: command-line entry point.
// Settings (later wins): appsettings.json ("SqlServer": {...}), environment SQLSTANDIN_ADDRESS/_PORT/_DATA/_SA_PASSWORD,
// command line --address --port --data --sa-password --verbose.
using System.Text.Json;
using StandIn.SqlServer;

var o = new SqlServerStandInOptions();
if (File.Exists("appsettings.json") && JsonDocument.Parse(File.ReadAllText("appsettings.json")).RootElement is var root
    && root.TryGetProperty("SqlServer", out var js))
{
    foreach (var p in js.EnumerateObject()) Set(p.Name, p.Value.ToString());
}
foreach (var (env, key) in new[] { ("ADDRESS", "address"), ("PORT", "port"), ("DATA", "data"), ("SA_PASSWORD", "sa-password") })
    if (Environment.GetEnvironmentVariable("SQLSTANDIN_" + env) is { Length: > 0 } v) Set(key, v);
for (int i = 0; i < args.Length; i++)
{
    var a = args[i].TrimStart('-');
    if (a.Contains('=')) Set(a[..a.IndexOf('=')], a[(a.IndexOf('=') + 1)..]);
    else if (a == "verbose") o.Verbose = true;
    else if (i + 1 < args.Length) Set(a, args[++i]);
}

var server = new SqlServerStandIn(o);
int port = server.Start();
Console.WriteLine($"SQL Server stand-in listening on {o.Address}:{port}, data in {server.DataFolder}");
var done = new ManualResetEventSlim();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
AppDomain.CurrentDomain.ProcessExit += (_, _) => done.Set();
done.Wait();
server.Stop();

void Set(string key, string value)
{
    switch (key.ToLowerInvariant().Replace("-", "").Replace("_", ""))
    {
        case "address": o.Address = value; break;
        case "port": o.Port = int.Parse(value); break;
        case "data" or "datafolder": o.DataFolder = value; break;
        case "sapassword": o.SaPassword = value; break;
        case "verbose": o.Verbose = bool.Parse(value); break;
    }
}
