using System;

namespace GARTARO.CameraSdk
{
    /// <summary>
    /// Thrown when a camera SDK call answers with an error code.
    /// </summary>
    public class SdkException : Exception
    {
        /// <summary>
        /// The error code the SDK answered with.
        /// </summary>
        public ErrorCode ErrorCode { get; }

        /// <param name="errorCode">The error code the SDK answered with.</param>
        public SdkException(ErrorCode errorCode)
            : base($"Camera SDK error {errorCode} ({(int)errorCode})")
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Throws an <see cref="SdkException"/> when the result of an SDK call is not success.
        /// </summary>
        /// <param name="errorCode">Result of an SDK call.</param>
        public static void ThrowOnNonSuccess(Int32 errorCode)
        {
            if (errorCode != 0)
            {
                throw new SdkException((ErrorCode)errorCode);
            }
        }
    }
}
