using System;
using Parse;

namespace Alritix.AOM
{
    public class ServiceException : Exception
    {
        /// <summary>
        /// Parse's error codes keep their numbers; UserNotFound is the game server's own code.
        /// </summary>
        public enum ErrorCode
        {
            InvalidSessionToken = 209,
            UserNotFound = 1000
        }

        public ServiceException(ParseException.ErrorCode code, string message, Exception inner) : base(message, inner)
        {
            Code = (ErrorCode)code;
        }

        public ErrorCode Code { get; private set; }
    }
}
