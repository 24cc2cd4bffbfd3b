/*
 * Builds failed Result and Result<T> values for a missing repository, connection factory or
 * installation id, each wrapping an Error whose first argument is the caller's member name,
 * supplied through CallerMemberName unless passed explicitly.
 */
using FensaRio;
using System.Runtime.CompilerServices;

namespace MelleNo2Klient
{
    internal static class ErrorFactory
    {
        public static Result CreateResultFailureMellenoRepositoryMissing([CallerMemberName] string methodName = "")
        {
            return Result.Failure(new Error(methodName, "Brak obiektu MellenoRepository"));
        }
        /// <summary>
        /// Same message as the non-generic overload, for callers that must return Result&lt;T&gt;;
        /// T is limited to reference types.
        /// </summary>
        public static Result<T> CreateResultFailureMellenoRepositoryMissing<T>([CallerMemberName] string methodName = "") where T : class
        {
            return Result<T>.Failure(new Error(methodName, "Brak obiektu MellenoRepository"));
        }
        /// <summary>
        /// Only a non-generic form exists for the missing installation id.
        /// </summary>
        public static Result CreateResultFailureIdInstallationMissing([CallerMemberName] string methodName = "")
        {
            return Result.Failure(new Error(methodName, "idInstalacji: parametr jest wymagany!"));
        }
        public static Result CreateResultFailureConnectionFactoryMissing([CallerMemberName] string methodName = "")
        {
            return Result.Failure(new Error(methodName, "Brak obiektu ConnectionFactory"));
        }
        public static Result<T> CreateResultFailureConnectionFactoryMissing<T>([CallerMemberName] string methodName = "") where T : class
        {
            return Result<T>.Failure(new Error(methodName, "Brak obiektu ConnectionFactory"));
        }
    }
}
