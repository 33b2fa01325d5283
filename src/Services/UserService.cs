/*
 * Handles user lookups, existence checks, password changes and the reset-by-email flow. The reset
 * flow needs two calls in order: SendResetPasswordEmailAsync stores a random code in Redis under
 * the email address for one hour and mails it, and ResetPasswordAsync then accepts the new
 * password only when the given code matches the stored one. Sending again for the same email
 * overwrites the key, so only the newest code works.
 */
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;
using Apimanager_backend.Tools;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using StackExchange.Redis;

namespace Apimanager_backend.Services
{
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
		private readonly ApiContext apiContext;
		private readonly IMapper mapper;
		private readonly ILogger<IUserService> logger;
        private readonly IConnectionMultiplexer redis;
        private readonly IEmailService emailService;
		
        /// <summary>
        /// Redis database index used for reset codes, apart from the refresh tokens that
        /// RefreshTokenService keeps in database 0.
        /// </summary>
        private readonly int DbSet=2;

		public UserService(ApiContext apiContext, IMapper automapper,ILogger<IUserService> logger, IConnectionMultiplexer redis, IEmailService emailService)
		{
			this.apiContext = apiContext;
			mapper = automapper;
			this.logger = logger;
            this.redis=redis;
            this.emailService = emailService;
     
        }
		public async Task<UserInfoDto> GetUserAsync(int userId)
		{
			// Include loads Roles so the mapped DTO has them. An unknown id throws 2004.
			var user = await apiContext.Users.Include(x => x.Roles).SingleOrDefaultAsync(x => x.Id == userId) ?? throw new BaseException(2004, "User not found"); ;
			return mapper.Map<UserInfoDto>(user);

		}
        public async Task<bool> IsEmailExist(string email)
        {
          return await apiContext.Users.AnyAsync(x=>x.Email == email);
        }

        public async Task<bool> IsUsernameExist(string username)
        {
            return await apiContext.Users.AnyAsync(x => x.Username == username);
        }

        public async Task ResetPasswordAsync(string email,string code,string newPassword)
        {
            var redis_db=redis.GetDatabase(DbSet);
           
            var result=await redis_db.StringGetAsync(email);
            // Both a missing or expired key and a wrong code give the same 5005 error, so the
            // caller cannot tell which check failed.
            if (!result.HasValue || result.ToString() != code)
            {
                throw new BaseException(5005, "验证码错误");
            }
            var user = await apiContext.Users.FirstOrDefaultAsync(x => x.Email == email) ?? throw new BaseException(2004, "用户不存在");
            user.PassHash = newPassword;
            apiContext.Users.Update(user);
            await apiContext.SaveChangesAsync();
        }

        public async Task SendResetPasswordEmailAsync(string email)
        {
            var randomCode=RandomCodeHelper.GetRandomCodeStr();
            var db = redis.GetDatabase(DbSet);
            // The code is stored before the email is sent, so a failed store (error 1005) sends no
            // email. If sending fails, the stored code stays valid until its hour runs out.
            if (!await db.StringSetAsync(email, randomCode, TimeSpan.FromHours(1)))
            {
                throw new BaseException(1005, "Redis Str Set Error");
            }
            string subject = "重置验证码";
            string message = $"您的重置验证码为：{randomCode}" +
                $"<br>有效期60分钟！";
            await emailService.SendEmailAsync(email, subject, message);
        }

        public async Task<UserInfoDto> UpdateUserAsync(int userId, UpdateUserDto dto)
        {
            var user = await apiContext.Users.FirstOrDefaultAsync(x => x.Id == userId)??throw new BaseException(2004,"用户不存在");
            // A null password keeps the current value. No other field of the DTO is applied here.
            user.PassHash = dto.password == null ? user.PassHash : dto.password;
            apiContext.Users.Update(user);
            await apiContext.SaveChangesAsync();
            return mapper.Map<UserInfoDto>(user);
        }
    }
}
