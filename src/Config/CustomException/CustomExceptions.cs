/*
 * Declares the domain errors the service throws. Each one fixes a business code and a message in
 * BaseException, and the tests read these codes back, for example 2004 for an unknown user.
 */
using Apimanager_backend.Exceptions;

namespace Apimanager_backend.Config.CustomException
{
    public class UserNotFoundException() : BaseException(2004, "用户不存在");

    public class UsernameExistException() : BaseException(2003, "用户名已存在");

    public class EmailExistException() : BaseException(2005, "邮箱已存在");

    public class CodeIncorrectException() : BaseException(5005, "验证码错误");

    public class PasswordIncorrectException() : BaseException(2006, "密码错误");

    public class NotAllowEmailException() : BaseException(2007, "邮箱不允许注册");

    public class RoleNotFoundException() : BaseException(2009, "角色不存在");

    public class ApiNotFoundException() : BaseException(3004, "API不存在");
}
