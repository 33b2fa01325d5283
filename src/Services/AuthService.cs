/*
 * Handles login and email-based self-registration. Login finds a user by username with roles
 * loaded and compares the stored PassHash field with the supplied string as given. Registration
 * takes two steps that share the registration config. First, SendRegisterCodeAsync checks the
 * allow-list and email uniqueness and mails the configured code. Then RegisterAsync repeats those
 * checks, adds a username check, compares the submitted code and creates the user.
 */
using Apimanager_backend.Config.CustomException;
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface IAuthService
{
    Task<UserInfoDto> LoginAsync(string username, string password);
    Task SendRegisterCodeAsync(string email);
    Task<UserInfoDto> RegisterAsync(RegisterRequestDto dto);
}

public class AuthService: IAuthService
{
    private readonly ApiContext _dbContext;
    private readonly IMapper _mapper;
    private readonly ISystemConfigService _systemConfigService;
    private readonly IUserService _userService;
    private readonly IEmailService _emailService;
    
    
    public AuthService(ApiContext dbContext, IMapper mapper, ISystemConfigService systemConfigService, IUserService userService, IEmailService emailService)
    {
        _dbContext = dbContext;
        _mapper = mapper;
        _systemConfigService = systemConfigService;
        _userService = userService;
        _emailService = emailService;
    }
    public async Task<UserInfoDto> LoginAsync(string username, string password)
    {
        var exist = await _dbContext.Users
            .Include(u => u.Roles)
            .FirstOrDefaultAsync(u => u.Username == username);
        if (exist is null)
            throw new UserNotFoundException();

        // The comparison is plain string equality, so the caller must pass the value in the same
        // form in which it is stored.
        if (exist.PassHash != password)
            throw new PasswordIncorrectException();

        return _mapper.Map<UserInfoDto>(exist);
    }

    public async Task SendRegisterCodeAsync(string email)
    {
        var SysConfig = await _systemConfigService.GetRegistConfig();
        if (SysConfig.AllowEmails.Contains(email) is false)
            throw new NotAllowEmailException();

        if (await _userService.IsEmailExist(email))
            throw new EmailExistException();

        // The code sent is the single Code value from the registration config, not one generated
        // for this request.
        await _emailService.SendEmailAsync(email, "验证码", $"【王中王】验证码：{SysConfig.Code}。 感谢你选择我们的服务。");
    }
    public async Task<UserInfoDto> RegisterAsync(RegisterRequestDto dto)
    {
        var SysConfig = await _systemConfigService.GetRegistConfig();
        
        if (SysConfig.AllowEmails.Contains(dto.Email) is false)
            throw new NotAllowEmailException();
        
        if (await _userService.IsUsernameExist(dto.Username))
            throw new UsernameExistException();
        
        if (await _userService.IsEmailExist(dto.Email))
            throw new EmailExistException();

        // Every registrant is checked against that same config code, and this check runs only
        // after the allow-list and uniqueness checks have passed.
        if (SysConfig.Code != dto.Code)
            throw new CodeIncorrectException();

        var userEntity = _mapper.Map<User>(dto);
        userEntity.CreatedTime = DateTime.UtcNow;
        userEntity.UpdatedTime = DateTime.UtcNow;
        // The starting balance comes from the same config snapshot used for the checks above.
        userEntity.UsageBalance = SysConfig.InitialBalance;
        userEntity.Roles = new List<UserRole>();
        // Self-registered users always get the role with key 2, one of the two ids the admin
        // create path accepts.
        userEntity.Roles.Add(await _dbContext.UserRoles.FindAsync(2));
        
        await _dbContext.Users.AddAsync(userEntity);
        await _dbContext.SaveChangesAsync();
        
        return _mapper.Map<UserInfoDto>(userEntity);
    }
}
