using System.Security.Cryptography;
using System.Text.Json;
using Apimanager_backend.Config.CustomException;
using Apimanager_backend.DataAbstractLayer;
using Apimanager_backend.Dtos;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface IUserService
{
    Task SendResetPasswordEmailAsync(string email);
    Task ResetPasswordAsync(string email, string code, string newPassword);
    Task<UserInfoDto> GetUserAsync(int userId);
    Task<UserInfoDto> UpdateUserAsync(int userId, UpdateUserDto user);
    public Task<bool> IsUsernameExist(string username);
    public Task<bool> IsEmailExist(string email);
}

public class UserService: IUserService
{
    private readonly ApimanagerDbContext _dbContext;
    private readonly IMapper _mapper;
    private readonly IEmailService _emailService;

    public UserService(ApimanagerDbContext dbContext, IMapper mapper, IEmailService emailService)
    {
        _dbContext = dbContext;
        _mapper = mapper;
        _emailService = emailService;
    }

    public async Task SendResetPasswordEmailAsync(string email)
    {
        if (await _dbContext.Users.AnyAsync(u => u.Email == email) is false)
            throw new UserNotFoundException();

        var code = RandomNumberGenerator.GetInt32(1000000, 9999999);
        await _emailService.SendEmailAsync(email, "【王中王】重置密码验证码", $"【王中王】验证码：{code}。 感谢你选择我们的服务。");

        var config = await _dbContext.SystemConfigs.FirstOrDefaultAsync(c => c.Name == "Register");
        config.ConfigBody = $@"{{
            ""Code"": ""{code}"",
            ""InitialBalance"": {config.ConfigBody.Split("InitialBalance")[1].Split(",")[0]},
            ""AllowEmails"":[{string.Join(",", config.ConfigBody.Split("AllowEmails")[1]
                .Split("[")[1]
                .Split("]")[0]
                .Split(",").Append('"' + email + '"').Distinct())}]
         }}";
        
        await _dbContext.SaveChangesAsync();
    }

    public async Task ResetPasswordAsync(string email, string code, string newPassword)
    {
        var config = await _dbContext.SystemConfigs.FirstOrDefaultAsync(c => c.Name == "Register");
        if (config is null || string.IsNullOrEmpty(code) || code != ReadConfigCode(config.ConfigBody))
            throw new CodeIncorrectException();

        await _dbContext.Users.Where(u=>u.Email == email).ExecuteUpdateAsync(p => p.SetProperty(x => x.PasswordHash, newPassword));
    }

    private static string? ReadConfigCode(string configBody)
    {
        using var document = JsonDocument.Parse(configBody);
        return document.RootElement.TryGetProperty("Code", out var value) ? value.ToString() : null;
    }

    public async Task<UserInfoDto> GetUserAsync(int userId)
    {
        var user = await _dbContext.Users.FindAsync(userId);
        return _mapper.Map<UserInfoDto>(user);
    }

    public async Task<UserInfoDto> UpdateUserAsync(int userId, UpdateUserDto user)
    {
        var userInfo = await _dbContext.Users.FindAsync(userId);
        
        _mapper.Map(user, userInfo);
        
        userInfo.UpdatedTime = DateTime.Now;
        
        await _dbContext.SaveChangesAsync();
        return _mapper.Map<UserInfoDto>(userInfo);
    }

    public async Task<bool> IsUsernameExist(string username)
    {
        return await _dbContext.Users.AnyAsync(user => user.Username == username);
    }

    public async Task<bool> IsEmailExist(string email)
    {
        return await _dbContext.Users.AnyAsync(user => user.Email == email);
    }
}
