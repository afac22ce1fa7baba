/*
 * An exception type that adds no state and only forwards a message to System.Exception.
 */
namespace Zennetia.Sites.Core.Routing
{
    public class InvalidAccessPathException : System.Exception
    {
        public InvalidAccessPathException(string message) : base(message)
        {
        }

        /// <summary>
        /// Keeps the causing exception as InnerException, so its stack trace remains available
        /// after wrapping.
        /// </summary>
        public InvalidAccessPathException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
