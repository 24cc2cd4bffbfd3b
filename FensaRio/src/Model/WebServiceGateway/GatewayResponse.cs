/*
 * Carries a result of type T with a success flag and error details; the constructor starts as
 * success with no data, an empty error list and an empty message.
 */
using System.Collections.Generic;

namespace FensaRio.Model.WebServiceGateway
{
    public class GatewayResponse<T> where T : class
    {
        public bool Success { get; set; }
        public T Data { get; set; }
        public List<string> Errors { get; set; }
        public string ErrorMessage { get; set; }

        public GatewayResponse()
        {
            Success = true;
            Data = null;
            Errors = new List<string>();
            ErrorMessage = string.Empty;
        }

        /// <summary>
        /// Builds a failure that carries the given message both as the single Errors entry and as
        /// ErrorMessage.
        /// </summary>
        public static GatewayResponse<T> Fail(string errorMessage)
        {
            return new GatewayResponse<T>
            {
                Success = false,
                Data = null,
                Errors = new List<string> { errorMessage },
                ErrorMessage = errorMessage
            };
        }
    }
}
