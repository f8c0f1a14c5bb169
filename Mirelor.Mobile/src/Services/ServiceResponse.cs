namespace Mirelor.Mobile.Services
{
    /// <summary>
    /// ServiceResponse
    /// </summary>
    public class ServiceResponse<Data>
    {
        /// <summary>
        /// Gets or sets the error.
        /// </summary>
        /// <value>The error.</value>
        public Error error { get; set; }
        /// <summary>
        /// Gets or sets the response data.
        /// </summary>
        /// <value>The response data.</value>
         public Data data { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is success.
        /// </summary>
        /// <value><c>true</c> if this instance is success; otherwise, <c>false</c>.</value>
        public bool isSuccess { get; set; }
    }

    /// <summary>
    /// RootObject
    /// </summary>
    public class RootObject<Data>
    {
        public Data data { get; set; }
        public Error error { get; set; }
        public bool isSuccess { get; set; }
    }

    /// <summary>
    /// Error
    /// </summary>
    public class Error
    {
        public string error { get; set; }
        public string errorDescription { get; set; }
    }


}
