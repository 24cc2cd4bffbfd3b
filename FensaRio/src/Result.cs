/*
 * Models an operation outcome as success or failure carrying an Error, and Result<T> adds a
 * class-typed Value. The constructors taking a flag and an error require success to pair with
 * Error.None and failure with any other error. Because Error is a record, that check compares Code
 * and Description by value. Exception variants are ordinary failures with IsException set in an
 * object initializer.
 */
using System;

namespace FensaRio;

/// <summary>
///     Represents the result of an operation.
/// </summary>
public class Result : ResultBase
{
    private Result(bool isSuccess, Error error)
    {
        // For example, (true, InvalidApiKey) or (false, Error.None) throws ArgumentException,
        // while (false, InvalidApiKey) is accepted.
        if ((isSuccess && error != Error.None) || (!isSuccess && error == Error.None))
        {
            throw new ArgumentException("Invalid error", nameof(error));
        }

        IsSuccess = isSuccess;
        Error = error;
    }

    public static Result Success()
    {
        return new Result(true, Error.None);
    }

    public static Result Failure(Error error)
    {
        return new Result(false, error);
    }

    public static Result Exception(Error error)
    {
        // IsException is init-only and is set in this initializer, so it cannot change once the
        // result exists.
        return new Result(false, error)
        {
            IsException = true
        };
    }
}

/// <summary>
///     Represents the result of an operation with a value.
/// </summary>
/// <typeparam name="T">Value type.</typeparam>
public class Result<T> : ResultBase where T : class
{
    public Result(bool isSuccess, Error error)
    {
        if ((isSuccess && error != Error.None) || (!isSuccess && error == Error.None))
        {
            throw new ArgumentException("Invalid error", nameof(error));
        }

        IsSuccess = isSuccess;
        Error = error;
    }

    /// <param name="value">Value.</param>
    public Result(T value)
    {
        // This constructor skips the consistency check and stores the value as given, null
        // included.
        IsSuccess = true;
        Error = Error.None;
        Value = value;
    }

    public T Value { get; init; }

    public static Result<T> Success(T value)
    {
        return new Result<T>(value);
    }

    public static Result<T> Failure(Error error)
    {
        return new Result<T>(false, error);
    }

    public static Result<T> Exception(Error error)
    {
        return new Result<T>(false, error)
        {
            IsException = true
        };
    }
}

/// <summary>
///     Represents the base properties of any result.
/// </summary>
public abstract class ResultBase
{
    public bool IsSuccess { get; protected set; }
    public bool IsFailure => !IsSuccess;
    public bool IsException { get; init; }

    public Error Error { get; protected set; }

    protected ResultBase()
    {
    }
}
