/*
 * Exception that carries a status code, optional details and an optional flag, alongside the
 * message.
 */
namespace MeldaRo.Entities
{
    public class CustomExeption : System.Exception
    {

        public CustomExeption(int statusCode, string message) : base(message)
        {
            this.StatusCode = statusCode;
            this.Message = message;
        }
        /// <summary>
        /// A two-argument call binds to the first constructor and a three-argument call binds to
        /// this one, because overload resolution prefers a candidate that leaves no optional
        /// arguments out.
        /// </summary>
        public CustomExeption(int statusCode, string message, string details = null) : base(message)
        {
            this.StatusCode = statusCode;
            this.Message = message;
            this.Details = details;
        }
        public CustomExeption(int statusCode, string message, string details = null,bool? logger=null) : base(message)
        {
            this.StatusCode = statusCode;
            this.Message = message;
            this.Details = details;
            this.Logger= logger;
        }



        public int StatusCode { get; set; }
        /// <summary>
        /// Hides Exception.Message, so setting it after construction changes only this property,
        /// not what callers holding a base-typed reference read.
        /// </summary>
        public string Message { get; set; }
        public string Details { get; set; }

        public bool? Logger { get; set; }
    }
}
