/*
 * Tests fix the behaviour of three parts: the tag-and-value parameter string BasPar, the claims
 * extension helpers and the form entry splitter. BasPar text holds "tag=>value" entries, each
 * ended by "~". The tests parse that text, read values as strings or typed values, write new
 * values and turn the result back into text. The claims tests build a subject from a user id,
 * server and database and split it back, and read the pvalue claim.
 */
using System.Security.Claims;
using Ixletor.Db;

namespace Ixletor.Tests;

public class BasParTests
{
    [Fact]
    public void String_round_trip_and_item_access()
    {
        // The trailing "broken" segment has no => separator; the asserts below show it is dropped
        // silently rather than rejected.
        var basPar = new BasPar("a=>1~b=>x~broken~");

        Assert.Equal("1", basPar.adhGetItem("a"));
        // An absent tag reads as an empty string, not null.
        Assert.Equal(string.Empty, basPar.adhGetItem("missing"));
        Assert.Equal("a=>1~b=>x~", basPar.getStringForDb());
        // Parsing the written text again gives identical text, so output is stable across a round
        // trip.
        Assert.Equal(basPar.getStringForDb(), new BasPar(basPar.getStringForDb()).getStringForDb());

        // Overwriting an existing tag keeps its position first; the expected text below shows true
        // is stored as 1.
        basPar.adhPutItem("a", true);
        // Dates with a time are written as yyyy.MM.dd HH:mm, and a null value becomes an empty
        // value after "=>".
        basPar.adhPutItem("d", new DateTime(2024, 5, 6, 7, 8, 0));
        basPar.adhPutItem("e", new DateTime(2024, 5, 6, 7, 0, 0));
        basPar.adhPutItem("n", null!);

        // Only a zero time part is dropped: midnight gives 2024.05.06, while e at 07:00 keeps its
        // time.
        basPar.adhPutItem("m", new DateTime(2024, 5, 6));

        Assert.Equal("a=>1~b=>x~d=>2024.05.06 07:08~e=>2024.05.06 07:00~n=>~m=>2024.05.06~", basPar.getStringForDb());
        // Duplicate tags in the source text throw instead of the last one winning.
        Assert.Throws<ArgumentException>(() => new BasPar("a=>1~a=>2~"));
    }

    /// <summary>
    /// The Filter case shows the tag FilterBenutzer does not match Filter as a substring, and the
    /// last case shows a final entry without a closing "~" still reads.
    /// </summary>
    [Theory]
    [InlineData("a=>1~b=>22~", "b", "22")]
    [InlineData("a=>1~b=>22~", "c", "")]
    [InlineData("FilterBenutzer=>3~Filter=>7~", "Filter", "7")]
    [InlineData("a=>ab~b=>5", "b", "5")]
    public void Static_adhGetItem_reads_value_after_tag(string values, string tag, string expected)
    {
        Assert.Equal(expected, BasPar.adhGetItem(values, tag));
    }

    [Fact]
    public void Typed_adhGetItem_parses_each_type()
    {
        var basPar = new BasPar("i=>42~bad=>x~b=>True~one=>1~d=>2024.05.06~t=>2024.05.06 07:08~");

        Assert.Equal(42, basPar.adhGetItem<int>("i"));
        // Unparsable or missing values fall back to the type default (0, false, or null for
        // DateTime?), while string returns the raw text.
        Assert.Equal(0, basPar.adhGetItem<int>("bad"));
        Assert.True(basPar.adhGetItem<bool>("b"));
        // "1" parses as true as well as "True".
        Assert.True(basPar.adhGetItem<bool>("one"));
        Assert.False(basPar.adhGetItem<bool>("bad"));
        Assert.Equal("x", basPar.adhGetItem<string>("bad"));
        Assert.Equal(new DateTime(2024, 5, 6), basPar.adhGetItem<DateTime?>("d"));
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), basPar.adhGetItem<DateTime?>("t"));
        Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), basPar.adhGetItem<DateTime>("t"));
        Assert.Null(basPar.adhGetItem<DateTime?>("bad"));
        Assert.Equal(0, basPar.adhGetItem<int>("missing"));
        Assert.Null(BasParHelper.Parse<string>(""));
    }
}

public class ClaimsHelperTests
{
    [Fact]
    public void Subject_is_built_and_split_back()
    {
        var principal = new ClaimsPrincipal(new ClaimsIdentity([ClaimsHelper.GetSubjectClaim(12, "srv", "db")]));

        Assert.Equal("12&srv&db", ClaimsHelper.GetSubject(12, "srv", "db"));
        Assert.Equal((12, "srv", "db"), principal.SplitSubject());
        Assert.Equal(12, principal.GetUserId());
    }

    [Fact]
    public void Missing_subject_gives_defaults_and_bad_id_throws()
    {
        Assert.Equal(default, ((ClaimsPrincipal?)null).SplitSubject());
        Assert.Equal(0, new ClaimsPrincipal(new ClaimsIdentity()).GetUserId());
        Assert.Equal(default, new[] { new Claim("sub", "") }.SplitSubject());
        // A non-numeric user id throws FormatException rather than defaulting to 0.
        Assert.Throws<FormatException>(() => new[] { new Claim("sub", "x&s&d") }.SplitSubject());
    }

    [Theory]
    [InlineData(new[] { "17", "5" }, 17L)]
    [InlineData(new[] { "abc" }, 0L)]
    [InlineData(new string[0], 0L)]
    public void GetPValue_reads_first_pvalue_claim(string[] values, long expected)
    {
        var principal = new ClaimsPrincipal(new ClaimsIdentity(values.Select(v => new Claim("pvalue", v))));

        Assert.Equal(expected, principal.GetPValue());
    }
}

public class FormulareHelperTests
{
    [Fact]
    public void Split_at_first_colon_drops_entries_without_key()
    {
        // Entries are split at the first colon only; those without a colon or with an empty key
        // are dropped, but an empty value is kept.
        var result = FormulareHelper.Split(["a:b:c", "nokey", ":x", "k:"]);

        Assert.Equal(new[] { ("a", "b:c"), ("k", "") }, result);
        Assert.Equal("a:b:c", FormulareHelper.Merge(result[0]));
    }
}
