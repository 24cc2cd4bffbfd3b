/*
 * Defines the error record that results carry, made of a Code and a Description, plus shared
 * static instances for recurring failures. Because Error is a record, two errors are equal when
 * both strings match, so None (two empty strings) is the value Result compares against to tell
 * success from failure.
 */
using System.Diagnostics.CodeAnalysis;

namespace FensaRio;

/// <summary>
///     Represents an error.
/// </summary>
/// <param name="Code">The code of the error.</param>
/// <param name="Description">The description of the error.</param>
public sealed record Error(string Code, string Description)
{
    /// <summary>
    ///     Null error.
    /// </summary>
    public static readonly Error None = new(string.Empty, string.Empty);

    /// <summary>
    /// Shared instances; since equality is by value, a new Error built with the same two strings
    /// compares equal to these.
    /// </summary>
    public static readonly Error EntityNotFound = new("EntityNotFound", "Entity not found");

    public static readonly Error UniqueConstraintConflict =
        new("UniqueConstraintConflict", "Given name already exists");

    /// <summary>
    /// Its Code is CommandOrQueryError, so code that matches on Code must use that string rather
    /// than the field name.
    /// </summary>
    public static readonly Error UnhandledExceptionInPromotorModule =
        new("CommandOrQueryError", "Please contact with site administrator");

    public static readonly Error UnhandledExceptionInWeb =
        new("UnhandledExceptionInWeb", "Please contact with site administrator");

    public static readonly Error InvalidJwtToken = new("InvalidJwtToken", "Invalid JWT Token");

    public static readonly Error InvalidCredentials = new("InvalidCredentials", "Invalid credentials");

    /// <summary>
    /// The Code string here is UserAccountInactive.
    /// </summary>
    public static readonly Error UserAccountIsInactive =
        new("UserAccountInactive", "User account is inactive. Please contact with site administrator");

    public static readonly Error RequiredRoleNotFound = new("RequiredRoleNotFound", "Required role not found");

    public static readonly Error InvalidApiKey = new("InvalidApiKey", "Invalid API KEY");

    public static readonly Error UserDoesNotExists = new("UserDoesNotExists", "User does not exists");

    public static readonly Error InvalidRefreshToken = new("InvalidRefreshToken", "Invalid refresh token");
}
