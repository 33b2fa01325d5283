/*
 * Exposes admin-only endpoints for listing, reading, creating, updating, deleting, banning and
 * unbanning users, counting them, and returning the fixed role list. Each action hands its
 * arguments to the admin service, or to the user service for a single-user lookup, and wraps the
 * result in a ResponseBase with code 1000 and "Success". Only UpdateUser catches BaseException and
 * turns it into a 404; the other actions let service exceptions propagate out of the controller.
 */
using Microsoft.AspNetCore.Authorization;
using Apimanager_backend.Dtos;
using Microsoft.AspNetCore.Mvc;
using Apimanager_backend.Services;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;

namespace Apimanager_backend.Controllers
{
	/// <summary>
	/// With this template each action is reached by its method name, for example
	/// api/Admin/UserList.
	/// </summary>
	[Route("api/[controller]/[action]")]
	[ApiController]
	public class AdminController : ControllerBase
	{
		private readonly IAdminService adminService;
		private readonly IUserService userService;
		public AdminController(IAdminService service, IUserService userService)
		{
			adminService = service;
			this.userService = userService;

		}

		[HttpGet]
		[Authorize(Roles = "Admin")]
		///用户列表
		public async Task<ActionResult<ResponseBase<List<UserInfoDto>>>> UserList(int pageIndex, int pageSize, bool desc)
		{

			// Paging and sort direction go to the service unchanged, and this action does no range
			// check on pageIndex or pageSize.
			var emp = await adminService.GetUsersAsync(pageIndex, pageSize, desc);
			var res = new ResponseBase<List<UserInfoDto>>(1000, "Success", emp);
			return Ok(res);
		}


		[HttpGet]
		[Authorize(Roles = "Admin")]
		///用户信息
		public async Task<ActionResult<ResponseBase<UserInfoDto>>> UserInfo(int userId)
		{

			var emp = await userService.GetUserAsync(userId);
			var res = new ResponseBase<UserInfoDto>(1000, "Success", emp);
			return Ok(res);
		}

		[HttpDelete]
		[Authorize(Roles = "Admin")]
		///删除用户
		public async Task<ActionResult<ResponseBase<Object>>> DeleteUser(int userId)
		{

			await adminService.DeleteUserAsync(userId);
			var res = new ResponseBase<Object>(1000, "Success", null);
			return Ok(res);
		}




		[HttpPost]
		[Authorize(Roles = "Admin")]
		///添加用户
		public async Task<ActionResult<ResponseBase<UserInfoDto>>> AddUser([FromBody] CreateUserDto dto)
		{
			// The service call is awaited inside the constructor argument, so if it throws, no
			// response object is built.
			var res = new ResponseBase<UserInfoDto>(1000, "Success", await adminService.CreateUserAsync(dto));
			return Ok(res);
		}


		[HttpPost]
		[Authorize(Roles = "Admin")]
		///禁用用户
		public async Task<ActionResult<ResponseBase<Object>>> Ban(int userId)
		{
			await adminService.BanUserAsync(userId);
			var res = new ResponseBase<Object>(1000, "Success", null);
			return Ok(res);
		}

		[HttpPost]
		[Authorize(Roles = "Admin")]
		///启用用户
		public async Task<ActionResult<ResponseBase<Object>>> UnBan(int userId)
		{
			await adminService.UnbanUserAsync(userId);
			var res = new ResponseBase<Object>(1000, "Success", null);
			return Ok(res);
		}




		[HttpPost]
		[Authorize(Roles = "Admin")]
		///修改用户信息
		public async Task<ActionResult<ResponseBase<UserInfoDto>>> UpdateUser([FromQuery] int userId, [FromBody] AdminUpdateUserDto dto)
		{
			try
			{
				var res = new ResponseBase<UserInfoDto>(1000, "Success", await adminService.UpdateUserAsync(userId, dto));
				return Ok(res);
			}
			catch (BaseException exc)
			{
				// Any BaseException, not only a missing user, is reported as 404 with the
				// exception's own code and message.
				var res = new ResponseBase<UserInfoDto>(exc.code, exc.message, null);
				return NotFound(res);
			}
		}

		[HttpGet]
		[Authorize(Roles = "Admin")]
		//获取用户数量
		public async Task<ActionResult<ResponseBase<Int32>>> UserCount()
		{
			var res = new ResponseBase<Int32>(1000, "Success", await adminService.UserCountAsync());
			return Ok(res);
		}

		[HttpGet]
		[Authorize(Roles = "Admin")]
		//获取用户角色表
		public async Task<ActionResult<ResponseBase<List<Role>>>> GetRoles()
		{
			// The roles are built here rather than fetched, and each Role's second argument
			// matches a role name used in the Authorize attributes.
			var list =  new List<Role>()
			{
				new Role("管理员","Admin"),
				new Role("普通用户","User")
			};
			var res = new ResponseBase<List<Role>>(list);
			return Ok(res);
		}
		
	}
}
