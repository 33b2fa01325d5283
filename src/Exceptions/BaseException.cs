/*
 * Base error that carries a numeric business code and its message beside the standard exception
 * message.
 */
namespace Apimanager_backend.Exceptions
{
    public class BaseException : Exception
    {
        public int code;
        public string message;

        public BaseException(int code, string message) : base(message)
        {
            this.code = code;
            this.message = message;
        }
    }
}
