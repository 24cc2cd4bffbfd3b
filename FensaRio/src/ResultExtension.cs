using System;
using System.Collections.Generic;
using System.Text;

namespace FensaRio;

/// <summary>
///     Provides extension methods for <see cref="Result" /> and <see cref="Result{T}" />.
/// </summary>
public static class ResultExtension
{
    /// <summary>
    ///     Provides an extension method for <see cref="Result" /> that allows to pattern match on the result.
    /// </summary>
    /// <typeparam name="T">Type of the result.</typeparam>
    /// <param name="result">The result on which to pattern match.</param>
    /// <param name="onSuccess">The function to execute when the result is successful.</param>
    /// <param name="onFailure">The function to execute when the result is a failure.</param>
    /// <param name="onException">The function to execute when the result is an exception.</param>
    /// <returns>The result of the successful or failed function.</returns>
    public static T? Match<T>(
        this Result result,
        Func<T?> onSuccess,
        Func<Error, T?> onFailure,
        Func<Error, T?>? onException = null)
    {
        // When onException is omitted, exception results fall through to onFailure, so callers
        // that don't care can pass two handlers.
        return result.IsSuccess ? onSuccess() :
            result.IsException ? (onException != null ? onException(result.Error) : onFailure(result.Error)) : onFailure(result.Error);
    }

    /// <summary>
    ///     Provides an extension method for <see cref="Result{TResult}" /> that allows to pattern match on
    ///     the result.
    /// </summary>
    /// <typeparam name="T">Type of the value returned by the provided function.</typeparam>
    /// <typeparam name="TResult">Type of the result value.</typeparam>
    /// <returns>
    ///     The return type of the success or failed function.
    /// </returns>
    /// <param name="result">The result on which to pattern match.</param>
    /// <param name="onSuccess">Function to execute on success.</param>
    /// <param name="onFailure">Function to execute in case of failure.</param>
    /// <param name="onException">The function to execute when the result is an exception.</param>
    public static T? Match<T, TResult>(
        this Result<TResult> result,
        Func<TResult, T?> onSuccess,
        Func<Error, T?> onFailure,
        Func<Error, T?>? onException = null) where TResult : class
    {
        // Value is read only on success; failure and exception handlers get just the Error,
        // because Value is null there.
        return result.IsSuccess ? onSuccess(result.Value) :
            result.IsException ? (onException != null ? onException(result.Error) : onFailure(result.Error)) : onFailure(result.Error);
    }

    /// <summary>
    ///     Provides an extension method for <see cref="Result" /> that allows to log if the result is an error.
    /// </summary>
    /// <param name="result">The result to log.</param>
    /// <param name="stringBuilder">The <see cref="StringBuilder" /> to use when logging.</param>
    /// <returns>The original <see cref="Result" />.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="stringBuilder" /> is null.</exception>
    public static Result LogIfError(this Result result,
        StringBuilder? stringBuilder)
    {
        // Covers every failure, and also a success whose IsException was set through an
        // initializer.
        if (result.IsException || !result.IsSuccess)
        {
            if (result.Error != null)
            {
                // The builder is checked only when there is something to write, so a null builder
                // passes for successful results without an exception.
                if (stringBuilder == null)
                {
                    throw new ArgumentNullException(nameof(stringBuilder));
                }

                // Appends one line in the "Code: Description" form.
                stringBuilder.AppendLine(result.Error.ToFormattedMessage());
            }
        }

        // Returns the same instance so the call can sit inside a chain.
        return result;
    }

    /// <summary>
    ///     Provides an extension method for <see cref="Result{T}" /> that allows to log if the result is an error.
    /// </summary>
    /// <param name="result">The result to log.</param>
    /// <param name="stringBuilder">The <see cref="StringBuilder" /> to use when logging.</param>
    /// <returns>The original <see cref="Result{T}" />.</returns>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="stringBuilder" /> is null.</exception>
    public static Result<T> LogIfError<T>(this Result<T> result,
        StringBuilder? stringBuilder) where T : class
    {
        // Same conditions as the non-generic overload: failures, plus anything flagged as an
        // exception.
        if (result.IsException || !result.IsSuccess)
        {
            if (result.Error != null)
            {
                if (stringBuilder == null)
                {
                    throw new ArgumentNullException(nameof(stringBuilder));
                }

                stringBuilder.AppendLine(result.Error.ToFormattedMessage());
            }
        }

        // Returns the same instance, so Value and Error are untouched for further chaining.
        return result;
    }

    /// <summary>
    ///     Provides an extension method for <see cref="IReadOnlyCollection{T}" /> that returns True
    ///     when at least one item is exist. False otherwise.
    /// </summary>
    /// <typeparam name="T">Type of items in the collection.</typeparam>
    /// <param name="collection">The collection.</param>
    /// <returns>True when at least one item is exist, False otherwise.</returns>
    public static bool HasItems<T>(this IReadOnlyCollection<T>? collection)
    {
        // A null collection counts as having no items instead of throwing.
        return collection != null && collection.Count > 0;
    }
}
