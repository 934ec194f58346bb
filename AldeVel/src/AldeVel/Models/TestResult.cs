using AldeVel.Models;

namespace AldeVel.Models
{
    /// <summary>
    /// Outcome of a call, with the error carried as a value instead of thrown.
    /// </summary>
    public class TestResult
    {
        /// <summary>
        /// was the call to the player successfull
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// In case of an error, we can add al relevant error message here instead of throwing exceptions all over.
        /// </summary>
        public string ErrorMessage { get; set; }

        #region Constructors

        /// <summary>
        /// Success defaults to false, so callers must set it to true on success.
        /// </summary>
        public TestResult()
        {
        }

        /// <summary>
        /// Always a failure; pass the message to explain it.
        /// </summary>
        public TestResult(string errorMessage)
        {
            Success = false;
            ErrorMessage = errorMessage;
        }

        #endregion End of Constructors
    }
}
