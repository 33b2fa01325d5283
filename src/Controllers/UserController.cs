/*
 * Serves the signed-in user's profile read and update, plus the password reset flow, with all work
 * delegated to IUserService. The profile actions require the User role and take the user id from
 * the "userId" claim. The two reset actions have no Authorize attribute of their own.
 */
using Apimanager_backend.Dtos;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.IdentityModel.Tokens;
using Swashbuckle.AspNetCore.Swagger;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Apimanager_backend.Exceptions;

namespace Apimanager_backend.Controllers
{
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class UserController : ControllerBase
    {

        private readonly IUserService userService;

        public UserController(IUserService userService)
        {
            this.userService = userService;
        }


        [HttpGet]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<UserInfoDto>>> UserInfo()
        {
            // First throws without a "userId" claim and int.Parse throws on a non-numeric value,
            // so a malformed token fails here before the service is called.
            var userId = User.Claims.First(x => x.Type == "userId").Value;
            var user = await userService.GetUserAsync(int.Parse(userId));
            ResponseBase<UserInfoDto> r = new(1000, "Success", user);
            return Ok(r);

        }

        [HttpPost]
        public async Task<ActionResult<ResponseBase<object>>> Resetpassword([FromBody] ResetPasswordDto dto)
        {
            try
            {
                // Email, code and new password go to the service in one call. Any BaseException it
                // raises becomes a 400 here, not the 404 the other controllers use.
                await userService.ResetPasswordAsync(dto.Email, dto.Code, dto.NewPassword);
                ResponseBase<object> r = new(1000, "Success", null);
                return Ok(r);
            }
            catch (BaseException ex) {
                ResponseBase<object> r = new(ex.code, ex.message, null);
                return StatusCode(400, r);
            }

        }

        [HttpPost]
        public async Task<ActionResult<ResponseBase<object>>> SendResetEmail([FromQuery] string email)
        {

            // There is no try block, so a BaseException raised while sending the email propagates
            // instead of being turned into a response.
            await userService.SendResetPasswordEmailAsync(email);
            ResponseBase<object> r = new(1000, "Success", null);
            return Ok(r);
        }

        [HttpPost]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<UserInfoDto>>> Update([FromBody] UpdateUserDto dto) 
        { 
            var userId = User.Claims.First(x => x.Type == "userId").Value;
            var user = await userService.UpdateUserAsync(int.Parse(userId), dto);
            ResponseBase<object> r = new(1000, "Success", user);
            return Ok(r);
        }



    }
}
