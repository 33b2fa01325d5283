/*
 * Serves endpoints for reading, listing, adding, updating, deleting and switching API records off
 * and on, passing each request to the API service. Reading and listing need the User role, and
 * every change needs Admin. Results return in ResponseBase with code 1000. Where a try block
 * exists, a BaseException becomes a 404 with the exception's code and message, while ApiList and
 * AddApi let exceptions propagate.
 */
using Apimanager_backend.Exceptions;
using Apimanager_backend.Dtos;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;


namespace Apimanager_backend.Controllers
{
	[Route("api/[controller]/[action]")]
	[ApiController]
	public class ApisController : ControllerBase
	{
		private readonly IApiService apiService;
		private readonly ILogger<ApisController> logger;

		public ApisController(IApiService apiService, ILogger<ApisController> logger)
		{
			this.apiService = apiService;
			this.logger = logger;
		}

		[HttpGet]
		[Authorize(Roles = "User")]
		public async Task<ActionResult<ResponseBase<ApiInfoDto>>> ApiInfo(int apiId)
		{
			try
			{

				var emp = await apiService.GetApiInfoAsync(apiId);
				var res = new ResponseBase<ApiInfoDto>(1000, "Success", emp);
				return Ok(res);
			}
			catch (BaseException exc)
			{
				var res = new ResponseBase<ApiInfoDto>(exc.code, exc.message, null);
				return NotFound(res);
			}
		}

		[HttpGet]
		[Authorize(Roles = "User")]
		public async Task<ActionResult<ResponseBase<List<ApiInfoDto>>>> ApiList(int pageIndex, int pageSize, bool desc)
		{

			// Paging arguments reach the service without validation, as in the admin user list.
			var emp = await apiService.GetApisAsync(pageIndex, pageSize, desc);
			var res = new ResponseBase<List<ApiInfoDto>>(1000, "Success", emp);
			return Ok(res);
		}

		[HttpPost]
		[Authorize(Roles = "Admin")]
		public async Task<ActionResult<ResponseBase<ApiInfoDto>>> AddApi([FromBody] CreateApiInfo createApiInfo)
		{
			var res = new ResponseBase<ApiInfoDto>(1000, "Success", await apiService.AddApiAsync(createApiInfo));
			return Ok(res);
		}

		[HttpDelete]
		[Authorize(Roles = "Admin")]
		public async Task<ActionResult<ResponseBase<Object>>> DeleteApi(int apiId)
		{
			try
			{
				await apiService.DeleteApiAsync(apiId);
				var res = new ResponseBase<Object>(1000, "Success", null);
				return Ok(res);
			}
			catch (BaseException exc)
			{
				// Every BaseException from deletion, whatever its code, becomes a 404 here.
				var res = new ResponseBase<Object>(exc.code, exc.message, null);
				return NotFound(res);
			}
		}

		/// <summary>
		/// UpdateApi puts no binding attribute on its parameters; under ApiController the complex
		/// DTO binds from the body, and apiId comes from the query string because the route
		/// template has no placeholder for it.
		/// </summary>
		[HttpPost]
		[Authorize(Roles = "Admin")]
		public async Task<ActionResult<ResponseBase<ApiInfoDto>>> UpdateApi(int apiId, UpdateApiDto updateApiDto) {

			try {
				var res = new ResponseBase<ApiInfoDto>(1000, "Success", await apiService.UpdateApiAsync(apiId, updateApiDto));
				return Ok(res);

			} catch (BaseException exc) {
				var res = new ResponseBase<ApiInfoDto>(exc.code, exc.message,null);
				return NotFound(res);
			}
		}

		[HttpPost]
		[Authorize(Roles = "Admin")]
		public async Task<ActionResult<ResponseBase<Object>>> BanApi(int userId)
		{
			try
			{
				// The userId query value is passed as is to OffApiAsync, and on success the
				// response carries no data.
				await apiService.OffApiAsync(userId);
				var res = new ResponseBase<Object>(1000, "Success",null);
				return Ok(res);

			}
			catch (BaseException exc)
			{
				var res = new ResponseBase<Object>(exc.code, exc.message, null);
				return NotFound(res);
			}
		}
		[HttpPost]
		[Authorize(Roles = "Admin")]
		public async Task<ActionResult<ResponseBase<Object>>> UnBanApi(int userId)
		{
			try
			{
				// Follows the same shape as BanApi, but calls OnApiAsync with the userId value.
				await apiService.OnApiAsync(userId);
				var res = new ResponseBase<Object>(1000, "Success", null);
				return Ok(res);

			}
			catch (BaseException exc)
			{
				var res = new ResponseBase<Object>(exc.code, exc.message, null);
				return NotFound(res);
			}
		}
	}
}
