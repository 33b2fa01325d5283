/*
 * Wraps a reply in a code, a message and optional data. The one-argument constructor marks success
 * with code 1000, and BusinessCode lists the login and permission failure codes.
 */
namespace Apimanager_backend.Dtos
{
    public class ResponseBase<T>
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public T? Data { get; set; }

        public ResponseBase(int code, string message, T? data)
        {
            Code = code;
            Message = message;
            Data = data;
        }

        public ResponseBase(T? data) : this(1000, "Success", data)
        {
        }
    }

    public enum BusinessCode
    {
        NotLogin = 2001,
        NotAllow = 2002
    }
}
