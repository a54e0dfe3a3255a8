/*
 * Defines the exceptions the app raises for server, sign-in, token, offline and registration
 * failures, plus an extension that turns a SecureString into a plain string. Each exception class
 * only sets a default message or builds one from its arguments, and passes any inner exception to
 * the base. Callers can therefore tell failures apart by type in their catch blocks.
 */
using System;
using System.Security;

namespace App
{
    /// <seealso cref="System.Exception" />
    public class UserNotActiveException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserNotActiveException"/> class.
        /// </summary>
        public UserNotActiveException() : 
                base(@"User is not ACTIVE!!!")
        {
        }
    }

    /// <summary>
    /// Has only a parameterless constructor, so it always carries the same fixed message and no
    /// inner exception.
    /// </summary>
    public class UnsuccessfulResponseException : Exception
    {
        public UnsuccessfulResponseException() :
            base(@"Api Server Responce is not Successful!!!")
        {
        }
    }

    class GoogleRegistrationException : Exception
    {
        public GoogleRegistrationException() :
            base(@"Google registration wasn't completed")
        {

        }

        /// <summary>
        /// Keeps the original failure as InnerException under a fixed message, so the cause
        /// survives while the type marks it as a registration failure.
        /// </summary>
        public GoogleRegistrationException(Exception exception) :
            base(@"Something went wrong in google registration!!!", exception)
        {

        }
    }

    public class OfflineException : Exception
    {
       
        public OfflineException() :
            base(@"User is Offline!!!")
        {
            
        }

        /// <summary>
        /// Appends a fixed sentence to the caller's text, so "Request timed out." becomes "Request
        /// timed out. Switch to offline mode."; with a null message the result is just a leading
        /// space and that sentence.
        /// </summary>
        public OfflineException(string message) :
            base(message + " Switch to offline mode.")
        {

        }
    }

    public static class PasswordUtilities
    {
        /// <summary>
        /// Convert this SecureString object to an unecrypted string.
        /// </summary>
        public static string ToUnsecureString(this SecureString value)
        {
            // A null input yields an empty string instead of an exception.
            if (value == null)
            {
                return string.Empty;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                // Copies the secret into an unmanaged Unicode buffer, then reads that buffer into
                // a managed string.
                ptr = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(value);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                // Runs whether or not the copy succeeded, and overwrites the unmanaged buffer with
                // zeros before freeing it so the plain text does not stay there.
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }

    class WrappedException : Exception
    {
        public WrappedException()
        {
                
        }

        public WrappedException(string message) : base(message)
        {

        }

        public WrappedException(string message, Exception exception) : base(message, exception)
        {

        }
    }
    class HttpResponseException : Exception
    {
        public HttpResponseException()
            : base(@"HttpWebResponse Is Not Successful !!!")
        {

        }
        public HttpResponseException(string message)
            : base(message)
        {

        }
        public HttpResponseException(string message, Exception exception)
            : base(message, exception)
        {

        }
        /// <summary>
        /// The status code is formatted by its enum name, so NotFound with "x" gives
        /// "HttpWebResponseIsNotOKException: Status Code: NotFound, Message: x".
        /// </summary>
        public HttpResponseException(System.Net.HttpStatusCode status, string message)
            : base(string.Format("HttpWebResponseIsNotOKException: Status Code: {0}, Message: {1}", status, message))
        {

        }
    }
    /// <summary>
    /// Derives from WebException, so handlers that catch WebException also catch this type.
    /// </summary>
    class ServerUnavailableException : System.Net.WebException
    {
        public ServerUnavailableException()
            : base(@"Server is not responding!!!")
        {

        }
        public ServerUnavailableException(string message)
            : base(message)
        {

        }
        public ServerUnavailableException(string message, Exception exception)
            : base(message, exception)
        {

        }
        public ServerUnavailableException(Exception exception)
            : base(@"Server is not responding!!!", exception)
        {

        }
    }
    class RefreshTokenExpiredException : Exception
    {
        public RefreshTokenExpiredException()
            : base(@"Refresh Token is Expire !!!")
        {

        }
        public RefreshTokenExpiredException(string message)
            : base(message)
        {
        }
        public RefreshTokenExpiredException(string message, Exception exception)
            : base(message, exception)
        {
        }
        /// <summary>
        /// Formats the issue date as month/day/four-digit year, and the slashes become the current
        /// culture's date separator.
        /// </summary>
        public RefreshTokenExpiredException(DateTime issued_utc)
            : base(@"Refresh Token is Expire !!! Issued: " + issued_utc.ToString("MM/dd/yyyy"))
        {
        }
    }
    class UnauthenticatedException : Exception
    {
        public UnauthenticatedException()
            : base(@"User is not authenticated !!!")
        {

        }
        public UnauthenticatedException(string message)
            : base(message)
        {

        }

        public UnauthenticatedException(string message, Exception exception)
            : base(message, exception)
        {

        }
    }
    /// <summary>
    /// Like WrappedException and ServiceException, this adds no members, so only its type tells it
    /// apart.
    /// </summary>
    class OperationException : Exception
    {
        public OperationException()
        {

        }

        public OperationException(string message) : base(message)
        {

        }

        public OperationException(string message, Exception exception) : base(message, exception)
        {

        }
    }
    class ServiceException : Exception
    {
        public ServiceException()
        {

        }

        public ServiceException(string message) : base(message)
        {

        }

        public ServiceException(string message, Exception exception) : base(message, exception)
        {

        }
    }
    class OfflineStoreOverflowException : Exception
    {
        public OfflineStoreOverflowException(string message) : base(message)
        {

        }
    }
}
