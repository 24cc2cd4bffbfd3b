/*
 * Adds SqlDataReader column readers that replace a database null with a fallback value instead of
 * throwing.
 */
using System.Data.SqlClient;

namespace MelleNo2Klient;

internal static class SqlTools
{
    public static string SafeGetString(this SqlDataReader reader, int colIndex)
    {
        if (!reader.IsDBNull(colIndex))
        {
            return reader.GetString(colIndex);
        }

        return string.Empty;
    }

    public static DateTime SafeGetDateTime(this SqlDataReader reader, int colIndex)
    {
        if (!reader.IsDBNull(colIndex))
        {
            return reader.GetDateTime(colIndex);
        }

        // With this fallback, a null column cannot be told apart from a stored minimum date.
        return DateTime.MinValue;
    }

    /// <summary>
    /// Unlike SafeGetDateTime, this keeps a database null distinguishable from a real date.
    /// </summary>
    public static DateTime? GetDateTime(this SqlDataReader reader, int colIndex)
    {
        if (!reader.IsDBNull(colIndex))
        {
            return reader.GetDateTime(colIndex);
        }

        return null;
    }

    /// <summary>
    /// GetInt32 expects an int column. A result of 0 may mean either a stored zero or a null.
    /// </summary>
    public static int SafeGetInt(this SqlDataReader reader, int colIndex)
    {
        if (!reader.IsDBNull(colIndex))
        {
            return reader.GetInt32(colIndex);
        }

        return 0;
    }
}
