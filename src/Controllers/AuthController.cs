/*
 * Handles login, token refresh, registration, sending a registration code by email, and logout.
 * Login and Refresh both issue an access token built from the user's id and roles, and pair it
 * with a refresh token held by the refresh-token service under the user id as a string. Logout
 * deletes that entry using the caller's userId claim. Before calling the auth service,
 * SendValidateCode and Register check the user service for an existing email or username and
 * return 409 on a match.
 */
using Apimanager_backend.Dtos;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Apimanager_backend.Controllers
{
	[Route("api/[controller]/[action]")]
	[ApiController]
	public class AuthController : ControllerBase
	{
		private readonly IAuthService authService;
		private readonly ITokenService tokenService;
		private readonly IRefreshTokenService refreshTokenService;
		private readonly IUserService userService;
		public AuthController(IAuthService authService, ITokenService tokenService, IRefreshTokenService refreshTokenService, IUserService userService)
		{
			this.authService = authService;
			this.tokenService = tokenService;
			this.refreshTokenService = refreshTokenService;
			this.userService = userService;
		}

		/**
		 *  登录
		 */
		[HttpPost]
		public async Task<ActionResult<ResponseBase<UserInfoDto>>> Login([FromBody] UserLoginDto dto)
		{

			// The returned user supplies both the id and the roles that go into the access token.
			var user = await authService.LoginAsync(dto.UserName, dto.Password);
			var token = tokenService.GenerateAccessToken(user.Id.ToString(), user.Roles);
			var refreshToken = await refreshTokenService.CreateRefereshTokenAsync(user.Id.ToString());

			// Login answers with code 2000 rather than 1000, and its payload is a LoginResponseDto
			// that bundles the user info with both tokens.
			var res = new ResponseBase<LoginResponseDto>(2000, "Login successful", new LoginResponseDto() { UserInfo = user, Token = token, RefreshToken = refreshToken });
			return Ok(res);
		}


		/**
		 *  刷新
		 */
		[HttpPost]
		public async Task<ActionResult<ResponseBase<RefreshResponseDto>>> Refresh([FromBody] RefreshResponseDto dto)
		{

			// The refresh token is checked against the stored one for the claimed UserId before
			// any user lookup, so an invalid pair returns 401 with code 2008 and no user data is
			// read.
			bool valid = await refreshTokenService.ValidateRefreshTokenAsync(dto.UserId.ToString(), dto.RefreshToken);
			if (!valid)
			{
				var res1 = new ResponseBase<RefreshResponseDto>(2008, "Refresh expires or is invalid", null);
				return Unauthorized(res1);
			}
			var user = await userService.GetUserAsync(dto.UserId);
			var token = tokenService.GenerateAccessToken(user.Id.ToString(), user.Roles);
			// No value from this update is used; the response carries the refresh token the client
			// sent in the request.
			await refreshTokenService.UpdateRefreshTokenAsync(user.Id.ToString());
			var res = new ResponseBase<RefreshResponseDto>(1000, "Success", new RefreshResponseDto() { UserId = dto.UserId, Token = token, RefreshToken = dto.RefreshToken });
			return Ok(res);
		}

		/**
		 *  注册
		 */
		[HttpPost]
		public async Task<ActionResult<ResponseBase<UserInfoDto>>> Register(RegisterRequestDto requestDto)
		{
			var u = await userService.IsUsernameExist(requestDto.Username);
			if (u)
			{
				var res1 = new ResponseBase<UserInfoDto>(2003, "用户名已存在", null);
				return StatusCode(409, res1);
			}
			try
			{
				var emp = await authService.RegisterAsync(requestDto);
				var res = new ResponseBase<UserInfoDto>(1000, "Success", emp);
				return Ok(res);
			}
			catch (BaseException exc)
			{
				var res = new ResponseBase<UserInfoDto>(exc.code, exc.message, null);
				// A BaseException during registration is reported as 500 with the exception's own
				// code and message.
				return StatusCode(500, res);
			}
		}


		[HttpPost]
		public async Task<ActionResult<ResponseBase<Object>>> SendValidateCode([FromQuery] string email)
		{
			var u = await userService.IsEmailExist(email);
			if (u)
			{
				var res1 = new ResponseBase<Object>(2005, "邮箱已存在", null);
				return StatusCode(409, res1);
			}

			await authService.SendRegisterCodeAsync(email);
			var res = new ResponseBase<Object>(1000, "Success", null);
			return Ok(res);
		}

		[HttpDelete]
		[Authorize(Roles = "User")]
		public async Task<ActionResult<ResponseBase<Object>>> Logout()
		{
			// First throws InvalidOperationException if the token has no claim of type userId.
			var userId = User.Claims.First(x => x.Type == "userId").Value;
			await refreshTokenService.DeleterRefreshTokenAsync(userId);
			var res = new ResponseBase<Object>(1000, "Success", null);
			return Ok(res);
		}




	}
}
