namespace FensaRio;

/// <summary>
///     Provides extension methods for <see cref="Error" />.
/// </summary>
public static class ErrorExtension
{
    /// <summary>
    ///     Converts an <see cref="Error" /> to a formatted message.
    /// </summary>
    /// <param name="error">The <see cref="Error" /> to convert.</param>
    /// <returns>A formatted string.</returns>
    public static string ToFormattedMessage(this Error error)
    {
        // A null error yields an empty string instead of throwing; otherwise the result looks like
        // "InvalidApiKey: Invalid API KEY".
        return error == null
            ? string.Empty
            : $"{error.Code}: {error.Description}";
    }
}
