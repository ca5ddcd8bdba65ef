/*
 * Exception type that carries a protocol error code. It has constructors for each base-exception
 * form and supports binary serialization by storing the code as an int under the key errorCode.
 * Message is replaced by the code's name, and ToString adds the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace rides.protocol
{
    [Serializable]
    public class ProtocolException : ApplicationException
    {
        /// <summary>
        /// Each value is fixed explicitly, which matters because the code crosses serialization as
        /// a plain int; renumbering would change what a stored code reads back as.
        /// </summary>
        public enum ErrorCodes
        {
            notset = 0,
            none = 1,
            undefined = 2,
            invalidUserOrPassword = 3,
            expiredSession = 4,
            incorrectDevice = 5,
            missingStep = 6,
            commandAlreadySent = 7,
            commandNotValid = 8,
            missingAttachment = 9,
            missingFile = 10,
            missingParameters = 11,
            uploadSessionExpired = 12,
            uploadPartNotExpected = 13,
            missingParticipation = 14,
            missingPendingAttachment = 15,
            uploadChecksumFail = 16,
            missingContent = 17,
            missingSchedAct = 18,
            missingCategory = 19,
            missingRide = 20,
            uploadSaveError = 21,
            invalidMacAddress = 22,
            dbUpdateError = 23,
            clientOutOfDate = 24,
            utcTimeOutOfSync = 25,
            unallowedState = 26,
            customActivityExpected = 27,
            nonCustomActivityExpected = 28,
            stepCustomDesignTime = 29,
            stepCustomNotFound = 30,
            stepCustomWrongType = 31,
            customActivityCorrupted = 32,
            invalidToken = 33,
            missingAttachmentFile = 34,
            editStepsNotAllowed = 35,
            invalidInput = 36,
            diskSpaceIsFull = 37,
            diskSpaceIsFullGuest = 38,
            dbSyncRunning = 39,
            deviceNotEnabled = 40,
            opera_expired = 41 // licence expired (011 ApiManager)
        }

        public ErrorCodes errorCode;

        /// <summary>
        /// Takes the code from the parameter rather than from info, so this path never reads the
        /// errorCode entry.
        /// </summary>
        protected ProtocolException(ErrorCodes err, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            errorCode = err;
        }

        protected ProtocolException(ErrorCodes err, string message, Exception innerException)
            : base(message, innerException)
        {
            errorCode = err;
        }

        protected ProtocolException(ErrorCodes err, string message)
            : base(message)
        {
            errorCode = err;
        }

        public ProtocolException(ErrorCodes err)
        {
            errorCode = err;
        }

        /// <summary>
        /// Reads back the int that GetObjectData writes under the same key; the two key strings
        /// must match, or deserialization fails.
        /// </summary>
        public ProtocolException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            errorCode = (ErrorCodes)info.GetInt32("errorCode");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("errorCode", (int)errorCode);
        }

        /// <summary>
        /// Ignores any message passed to a constructor: ErrorCodes.expiredSession yields
        /// "expiredSession", and an int with no named member yields its digits.
        /// </summary>
        public override string Message
        {
            get
            {
                return errorCode.ToString();
            }
        }

        public override string ToString()
        {
            // With no inner exception the text ends after "InnerEx: ", for example
            // "ProtocolException: Code: missingFile, InnerEx: ".
            return "ProtocolException: Code: " + errorCode.ToString() + ", InnerEx: " + (InnerException != null ? InnerException.ToString() : "");
        }
    }
}
