/*
 * Sends caught exceptions to App Center Crashes with caller details attached, and wraps an
 * exception into a failed ServiceResponse for service methods to return.
 */
using Mirelor.Mobile.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Mirelor.Mobile.Helpers
{
    public static class ErrorHelper
    {
        /// <summary>
        /// The three caller parameters are filled in at each call site, so callers normally pass
        /// only the exception and, optionally, a custom message.
        /// </summary>
        public static void Write(Exception ex, [CallerFilePath] string filePath = "", [CallerMemberName] string methodName = "", [CallerLineNumber] int lineNumber = 0, string customMessage = "")
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>
            {
                { "filepath", filePath },
                { "methodName", methodName },
                { "lineNumber", lineNumber.ToString() },
                { "customMessage", customMessage }
            };

            // All four entries are sent as string properties next to the exception, so the line
            // number is turned into text first.
            Crashes.TrackError(ex, dictionary);
        }

        public static ServiceResponse<T> GetServiceErrorObject<T>(Exception ex)
        {
            // The result has isSuccess false and default data, so for a reference type data is
            // null; the message and stack trace go into the Error object.
            return new ServiceResponse<T>
            {
                isSuccess = false,
                data = default(T),
                error = new Error { error = ex.Message, errorDescription = ex.StackTrace }
            };
        }
    }
}
