using System;

namespace MelleNo2Klient;

/// <summary>
/// Exception thrown by the MelleNo2Klient library.
/// </summary>
public class MellenoException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MellenoException"/> class with default values.
    /// </summary>
    public MellenoException() { }

    /// <summary>
    /// Initializes a new instance of the <see cref="MellenoException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public MellenoException(string message) : base(message) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="MellenoException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public MellenoException(string message, Exception innerException) : base(message, innerException) { }
}
