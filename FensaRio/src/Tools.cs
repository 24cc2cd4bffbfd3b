/*
 * Static helpers convert between strings and dates, numbers, T/N flags, file names, XML node text
 * and braced GUID strings. Most string-taking helpers first pass input through GetStringOrEmpty,
 * so null is handled as an empty string. The parsing helpers return a fallback instead of throwing
 * on bad text: DateTime.MinValue for dates, 0 for numbers and false for flags. The number helpers
 * still throw when the digits overflow.
 */
using System;
using System.Globalization;
using System.Text;
using System.Xml;

namespace FensaRio;

/// <summary>
///     Miscellaneous
/// </summary>
public static class Tools
{
    public static string GetStringOrEmpty(string s)
    {
        return s ?? String.Empty;
    }

    /// <summary>
    /// Parses with the invariant culture and an exact format, so every field and separator must
    /// match that format precisely.
    /// </summary>
    public static DateTime StringToDateTime(string dateString, string format = "yyyy-MM-dd HH:mm:ss")
    {
        dateString = GetStringOrEmpty(dateString);
        // Longer input is cut to the format length, then an ISO 'T' separator is replaced, so an
        // ISO value with or without fractional seconds becomes 19 characters with a space.
        if (dateString.Length > format.Length)
            dateString = dateString.Substring(0, format.Length);
        dateString = dateString.Replace("T", " ");
        var formatProvider = CultureInfo.InvariantCulture;
        try
        {
            return DateTime.ParseExact(dateString, format, formatProvider);
        }
        catch
        {
            // Any parse failure, including empty or null input, yields DateTime.MinValue, which
            // callers must test for instead of catching.
            return DateTime.MinValue;
        }
    }

    /// <summary>
    /// Escapes the five XML-special characters and replaces each Polish diacritic letter with a
    /// decimal character reference whose number is the letter's Unicode code point; all other
    /// characters are copied unchanged.
    /// </summary>
    public static string ReplaceSpecjalChars(string input)
    {
        input = GetStringOrEmpty(input);
        if (input.Length == 0) return String.Empty;

        var output = new StringBuilder(input.Length * 2);

        foreach (var ch in input)
            switch (ch)
            {
                // Each character is handled once, so an entity already present in the input is
                // escaped again: "&lt;" becomes "&amp;lt;".
                case '&':
                    output.Append("&amp;");
                    break;
                case '<':
                    output.Append("&lt;");
                    break;
                case '>':
                    output.Append("&gt;");
                    break;
                case '\"':
                    output.Append("&quot;");
                    break;
                case '\'':
                    output.Append("&#39;");
                    break;
                case 'ą':
                    output.Append("&#261;");
                    break;
                case 'ę':
                    output.Append("&#281;");
                    break;
                case 'ś':
                    output.Append("&#347;");
                    break;
                case 'ć':
                    output.Append("&#263;");
                    break;
                case 'ń':
                    output.Append("&#324;");
                    break;
                case 'ó':
                    output.Append("&#243;");
                    break;
                case 'ł':
                    output.Append("&#322;");
                    break;
                case 'ż':
                    output.Append("&#380;");
                    break;
                case 'ź':
                    output.Append("&#378;");
                    break;
                case 'Ą':
                    output.Append("&#260;");
                    break;
                case 'Ę':
                    output.Append("&#280;");
                    break;
                case 'Ś':
                    output.Append("&#346;");
                    break;
                case 'Ć':
                    output.Append("&#262;");
                    break;
                case 'Ń':
                    output.Append("&#323;");
                    break;
                case 'Ó':
                    output.Append("&#211;");
                    break;
                case 'Ł':
                    output.Append("&#321;");
                    break;
                case 'Ż':
                    output.Append("&#379;");
                    break;
                case 'Ź':
                    output.Append("&#377;");
                    break;
                default:
                    output.Append(ch);
                    break;
            }

        return output.ToString();
    }

    /// <summary>
    /// Keeps only ASCII 0-9, so "-12,5" gives "125" and the sign and decimal separator are lost.
    /// </summary>
    public static string OnlyDigits(string input)
    {
        var result = new StringBuilder();
        var s = GetStringOrEmpty(input);
        foreach (var ch in s)
            if ((ch >= '0') && (ch <= '9'))
                result.Append(ch);
        return result.ToString();
    }

    public static int StringToInt(string input)
    {
        input = Tools.OnlyDigits(input);
        // An empty digit string gives 0; more digits than int can hold, such as eleven nines, make
        // int.Parse throw OverflowException.
        return !String.IsNullOrEmpty(input) ? int.Parse(input) : 0;
    }

    public static long StringToLong(string input)
    {
        input = Tools.OnlyDigits(input);
        // Same as StringToInt, but overflow happens only past long.MaxValue; twenty nines throw.
        return !string.IsNullOrEmpty(input) ? long.Parse(input) : 0;
    }

    public static bool StringToBool(string input)
    {
        input = GetStringOrEmpty(input);
        // Only "T" or "t" is true; "N", "TAK", empty and null all give false.
        return input.Equals("T", StringComparison.OrdinalIgnoreCase);
    }

    public static string BoolToString(bool input)
    {
        // Inverse of StringToBool: true becomes T and false becomes N, which parses back to false.
        return input ? "T" : "N";
    }

    public static string GetFileName(string filePath, string separator)
    {
        // Neither argument is replaced with an empty string first, so a null filePath or separator
        // throws.
        int pos = filePath.LastIndexOf(separator);
        // "a/b.txt" and "/b.txt" with "/" both give "b.txt"; a path with no separator is returned
        // whole.
        return (pos >= 0) ? filePath.Substring(pos + separator.Length) : filePath;
    }

    public static string GetAttrValue(XmlNode xNode, string attrName, string value)
    {
        // Attributes is null for non-element nodes, and the null-conditional makes that case
        // return the default just like a missing attribute.
        var xAttr = xNode.Attributes?[attrName];
        return xAttr == null ? value : xAttr.InnerText;
    }

    public static string GetNodeValue(XmlNode xRoot, string nodeName, string value)
    {
        // nodeName is an XPath expression evaluated relative to xRoot; the first match's InnerText
        // is returned, or the default when nothing matches.
        var xNode = xRoot.SelectSingleNode(nodeName);
        return xNode == null ? value : xNode.InnerText;
    }
    
    /// <summary>
    /// Generowanie GUID znanego w MELLENO
    /// </summary>
    public static string NowyGUID()
    {
        // Format B gives lowercase hex digits in hyphenated groups wrapped in braces.
        return Guid.NewGuid().ToString("B");
    }

    /// <summary>
    /// Convert GUID do znanego w MELLENO
    /// </summary>
    public static string MellenoGuid(Guid id)
    {
        // Uses the same braced format as NowyGUID, so both give identical strings for the same
        // Guid.
        return id.ToString("B");
    }
}
