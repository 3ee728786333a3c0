/*
 * Describes a failed online request by reason, numeric code, exception and message, and offers
 * three ready-made errors for timeout, missing permission and cancellation.
 */
using Carbon.Online;
using System;

namespace Systems.Online
{
    class OnlineError : IRequestError
    {
        public ErrorReason Reason { get; set; }
        public int ErrorCode { get; set; }
        public Exception Exception{ get; set; }
        public string Message { get; set; }

        /// <summary>
        /// Each preset is a single shared instance created once, with ErrorCode 0 and no Exception
        /// set.
        /// </summary>
        public static readonly OnlineError TimeOutErr = new OnlineError()
        {
            Reason = ErrorReason.TimeOut,
            ErrorCode = 0,
            Message = "Request timed out."
        };

        /// <summary>
        /// An unavailable feature is reported under the NoPermitError reason.
        /// </summary>
        public static readonly OnlineError FeatureUnvailableErr = new OnlineError()
        {
            Reason = ErrorReason.NoPermitError,
            ErrorCode = 0,
            Message = "Feature Unavailable."
        };

        public static readonly OnlineError CancelledErr = new OnlineError()
        {
            Reason = ErrorReason.Cancelled,
            ErrorCode = 0,
            Message = "Request cancelled."
        };
    }
}
