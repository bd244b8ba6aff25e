// Stand-in for the Amazon SDK's runtime part: the callback result of an asynchronous call.
using System;
using System.Net;

namespace Amazon.Runtime
{
    public class AmazonWebServiceResponse
    {
        public HttpStatusCode HttpStatusCode { get; set; }
    }

    public class AmazonServiceResult<TRequest, TResponse>
    {
        public TResponse Response { get; private set; }
        public Exception Exception { get; private set; }

        /// <summary>
        /// The request argument is ignored and not kept, while the SDK's result exposes it as
        /// Request.
        /// </summary>
        public AmazonServiceResult(TRequest request, TResponse response, Exception exception)
        {
            Response = response;
            Exception = exception;
        }
    }

    public delegate void AmazonServiceCallback<TRequest, TResponse>(AmazonServiceResult<TRequest, TResponse> responseObject);

    public class AmazonServiceException : Exception
    {
        public AmazonServiceException(string message, HttpStatusCode statusCode) : base(message + " (" + (int)statusCode + " " + statusCode + ")")
        {
        }
    }
}
