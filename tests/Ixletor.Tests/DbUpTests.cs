/*
 * Tests cover a DbUp script provider that loads embedded .sql resources and appends a content hash
 * to each script name. They also cover the name format that splits the plain name from the hash at
 * the first "#", and a worker that runs upgrades for a list of connection strings.
 */
using DbUp.Engine;
using Ixletor.DbUp;

namespace Ixletor.Tests;

public class DbUpTests
{
    const string Content = "create table A (Id int)\n";
    /// <summary>
    /// Computed once from Content, so it must equal what the provider derives for the embedded
    /// 0001_A script, whose contents match Content.
    /// </summary>
    static readonly string Hash = HashedSqlScript.GenerateHash(Content);

    [Fact]
    public void Provider_names_embedded_scripts_with_content_hash_in_name_order()
    {
        var provider = new EmbeddedScriptWithHashInNameProvider(typeof(DbUpTests).Assembly, s => s.EndsWith(".sql"));

        // A null connection manager is passed, so listing scripts does not touch a database.
        var scripts = provider.GetScripts(null!).ToArray();

        // Scripts come back ordered by plain name; 0001_A precedes 0002_B.
        Assert.Equal(new[] { "Ixletor.Tests.Scripts.0001_A.sql", "Ixletor.Tests.Scripts.0002_B.sql" },
            scripts.Select(x => HashedSqlScript.Parse(x.Name)!.PlainName));
        Assert.Equal($"Ixletor.Tests.Scripts.0001_A.sql#{Hash}", scripts[0].Name);
        Assert.Equal(Content, scripts[0].Contents);
        // A filter that matches no resource gives an empty list, not an error.
        Assert.Empty(new EmbeddedScriptWithHashInNameProvider(typeof(DbUpTests).Assembly, s => s.EndsWith(".txt")).GetScripts(null!));
    }

    [Fact]
    public async Task Worker_fails_to_start_when_an_upgrade_fails()
    {
        var worker = new Worker(["Server=127.0.0.1,1;Database=tenant1;User Id=sa;Password=x;Encrypt=False;Connect Timeout=2"],
            Microsoft.Extensions.Logging.Abstractions.NullLogger<Worker>.Instance);

        // The upgrade's SqlException propagates out of StartAsync, so a failed upgrade stops the
        // host from starting.
        await Assert.ThrowsAsync<Microsoft.Data.SqlClient.SqlException>(() => worker.StartAsync(default));
    }

    [Fact]
    public void Hash_is_base64_md5_of_utf8_content()
    {
        // The non-ASCII input fixes the exact digest, so changing the text encoding would break
        // this expectation.
        Assert.Equal("hBm3HIeiJaLHC1BIb77lRQ==", HashedSqlScript.GenerateHash("ä"));
        Assert.Equal(EmbeddedScriptWithHashInNameProvider.GenerateHash(Content), Hash);
    }

    [Theory]
    [InlineData("a#b#c", true, "a", "b#c")]
    [InlineData("a.sql", false, null, null)]
    public void TryParse_splits_at_first_hash(string name, bool ok, string? plain, string? hash)
    {
        Assert.Equal(ok, HashedSqlScript.TryParse(name, out var result));
        Assert.Equal(plain, result?.PlainName);
        Assert.Equal(hash, result?.ContentHash);
        Assert.Equal(ok, HashedSqlScript.Parse(name) != null);
        if (ok) Assert.Equal(name, result!.ToString());
    }

    [Theory]
    [InlineData("a.sql#stale")]
    [InlineData("a.sql")]
    public void FromScript_takes_plain_name_and_recomputes_hash(string name)
    {
        // Any existing hash suffix is discarded and the hash is recomputed from the contents.
        var script = HashedSqlScript.FromScript(new SqlScript(name, Content));

        Assert.Equal("a.sql", script.PlainName);
        Assert.Equal(Hash, script.ContentHash);
    }
}
