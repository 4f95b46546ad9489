namespace CommonUtils
{
    /// <summary>
    /// A common structure that is used for repsonses from various core systems.
    /// </summary>
    public class ResultObject<T>
    {
        /// <summary>
        /// An error "code" that can be transmitted. This value should be 0 if there is no error reported.
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// A simple error message. This may also be used as a "confirmation" or "success" result.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// A more detailed error message. This is better suited for technical computer-based errors such as "null-reference" or "argument out of range". Generally not intended for the customer to see.
        /// </summary>
        public string ErrorDetail { get; set; }

        /// <summary>
        /// The captured / returned result from a given operation. This will be used to store the response from an operation if it completes successfully.
        /// </summary>
        public T Result { get; set; }

        /// <summary>
        /// An entire string that can be used for logging that includes "message" and "detail".
        /// </summary>
        public string FullErrorMessage
        {
            // Builds text such as "Not found (404) >> key missing"; the detail part is dropped
            // when it is null or whitespace.
            get
            {
                // A null ErrorMessage gives an empty string here, so the result would begin with a
                // space, as in " (5)".
                var value = $"{ErrorMessage} ({ErrorCode})";

                if (!string.IsNullOrWhiteSpace(ErrorDetail))
                {
                    value += $" >> {ErrorDetail}";
                }

                // This is built even for successful results, so a success gives text like "Saved
                // (0)".
                return value;
            }
        }

        /// <summary>
        /// A computed property that indicates if the "ErrorCode" value is set to 0.
        /// </summary>
        public bool IsSuccess => ErrorCode == 0;
    }
}
