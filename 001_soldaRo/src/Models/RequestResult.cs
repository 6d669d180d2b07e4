/*
 * The generic outcome of a request: a success flag, an HTTP status code, a typed result, and an
 * error description that defaults to an empty string.
 */
using System.Net;

namespace soldaRo.Models
{
    public class RequestResult<T>
    {
        public bool IsSuccess { get; set; }
        public string ErrorDescription { get; set; } = "";
        public HttpStatusCode StatusCode { get; set; }
        public T Result { get; set; }
    }
}
