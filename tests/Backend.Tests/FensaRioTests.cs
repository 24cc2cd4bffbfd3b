/*
 * Unit tests for the library's helpers. They cover the Result and Result<T> outcome types with
 * their Error payload, Match and LogIfError, the HasItems collection check, and the Tools
 * conversion functions. Each test calls a helper directly with literal input and asserts the exact
 * output. Together they record the edge cases: null input, empty collections, unparsable text and
 * integer overflow.
 */
using System.Text;
using FensaRio;

namespace Backend.Tests;

public class FensaRioTests
{
    [Fact]
    public void ResultCarriesValueOrError()
    {
        var ok = Result<string>.Success("x");
        Assert.True(ok.IsSuccess);
        Assert.Equal("x", ok.Value);

        // A failure built from a non-empty Error leaves Value null and is not flagged as an
        // exception. IsException is set by Result.Exception, not by Failure.
        var failed = Result<string>.Failure(new Error("Kod", "Opis"));
        Assert.True(failed.IsFailure);
        Assert.False(failed.IsException);
        Assert.Null(failed.Value);

        Assert.True(Result.Exception(new Error("E", "boom")).IsException);
        // A failure needs an error, a success must not carry one.
        Assert.Throws<ArgumentException>(() => Result.Failure(Error.None));
        // An Error whose code and description are both empty is rejected the same way as
        // Error.None.
        Assert.Throws<ArgumentException>(() => Result.Failure(new Error("", "")));
        // The constructor also enforces the reverse rule: a success that carries an error throws.
        Assert.Throws<ArgumentException>(() => new Result<string>(true, new Error("E", "x")));
    }

    [Fact]
    public void MatchPicksTheHandlerOfTheOutcome()
    {
        var error = new Error("E", "opis");
        Assert.Equal("ok:v", Result<string>.Success("v").Match(v => "ok:" + v, e => "fail"));
        Assert.Equal("fail:E", Result<string>.Failure(error).Match(v => "ok", e => "fail:" + e.Code));
        // With three handlers, an exception result goes to the third one.
        Assert.Equal("ex", Result<string>.Exception(error).Match(v => "ok", e => "fail", e => "ex"));
        // Without an exception handler, an exception result falls through to the failure one.
        Assert.Equal("fail", Result.Exception(error).Match(() => "ok", e => "fail"));
        Assert.Equal("ok", Result.Success().Match(() => "ok", e => "fail"));
    }

    [Fact]
    public void LogIfErrorWritesOnlyFailures()
    {
        var sb = new StringBuilder();
        // A success does not use the writer, so passing null here does not throw. A failure with a
        // null writer does throw, as checked below.
        Result.Success().LogIfError(null);
        Result.Failure(new Error("InvalidApiKey", "Invalid API KEY")).LogIfError(sb);
        Result<string>.Success("v").LogIfError(sb);
        // Only the failure was written: its code, a colon, a space, its description and a newline.
        // The successful Result<string> added nothing.
        Assert.Equal("InvalidApiKey: Invalid API KEY" + Environment.NewLine, sb.ToString());
        Assert.Throws<ArgumentNullException>(() => Result.Failure(new Error("E", "x")).LogIfError(null));
        // Called on a null Error, ToFormattedMessage returns an empty string instead of throwing.
        Assert.Equal(string.Empty, ((Error)null!).ToFormattedMessage());
    }

    [Fact]
    public void HasItemsIsFalseForNullAndEmpty()
    {
        Assert.False(((IReadOnlyCollection<int>?)null).HasItems());
        Assert.False(new List<int>().HasItems());
        Assert.True(new List<int> { 1 }.HasItems());
    }

    [Fact]
    public void ToolsConvert()
    {
        // Fractional seconds are dropped, so both inputs give the same whole-second DateTime. Text
        // that does not parse gives DateTime.MinValue.
        Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), Tools.StringToDateTime("2024-03-05T10:20:30.123"));
        Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), Tools.StringToDateTime("2024-03-05T10:20:30"));
        Assert.Equal(DateTime.MinValue, Tools.StringToDateTime("nie data"));
        // & and < become named entities, and non-ASCII letters become decimal character
        // references: ą becomes &#261; and Ł becomes &#321;.
        Assert.Equal("a&amp;b&lt;&#261;&#321;", Tools.ReplaceSpecjalChars("a&b<ąŁ"));
        // OnlyDigits drops the sign and the comma, so "-1,5" gives "15". StringToInt gives 15 for
        // the same input and 0 for null.
        Assert.Equal("15", Tools.OnlyDigits("-1,5"));
        Assert.Equal(15, Tools.StringToInt("-1,5"));
        Assert.Equal(0, Tools.StringToInt(null!));
        // 2147483648 is int.MaxValue + 1, so StringToInt overflows while StringToLong holds the
        // value.
        Assert.Throws<OverflowException>(() => Tools.StringToInt("2147483648"));
        Assert.Equal(2147483648L, Tools.StringToLong("2147483648"));
        // StringToBool accepts "t" but not "TAK". BoolToString(false) gives "N".
        Assert.True(Tools.StringToBool("t"));
        Assert.False(Tools.StringToBool("TAK"));
        Assert.Equal("N", Tools.BoolToString(false));
        // GetFileName returns the part after the separator, even when the separator is the first
        // character.
        Assert.Equal("b.txt", Tools.GetFileName("a/b.txt", "/"));
        Assert.Equal("b.txt", Tools.GetFileName("/b.txt", "/"));
        var xml = new System.Xml.XmlDocument();
        xml.LoadXml("<r a=\"1\"><n>v</n></r>");
        // GetAttrValue and GetNodeValue return the given default when the attribute or child node
        // is absent.
        Assert.Equal("1", Tools.GetAttrValue(xml.DocumentElement!, "a", "d"));
        Assert.Equal("d", Tools.GetAttrValue(xml.DocumentElement!, "b", "d"));
        Assert.Equal("v", Tools.GetNodeValue(xml.DocumentElement!, "n", "d"));
        Assert.Equal("d", Tools.GetNodeValue(xml.DocumentElement!, "m", "d"));
        var id = Guid.NewGuid();
        // MellenoGuid wraps the Guid's default text in braces. NowyGUID returns a new id in that
        // lower-case braced form.
        Assert.Equal("{" + id + "}", Tools.MellenoGuid(id));
        Assert.Matches("^\\{[0-9a-f-]{36}\\}$", Tools.NowyGUID());
    }
}
