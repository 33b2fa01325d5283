/*
 * Exposes package administration and user package time over HTTP. Each action forwards to
 * IPackageService and wraps the result in ResponseBase. Admin actions add, update and delete
 * packages and adjust any user's package time. User-role actions read packages and extend their
 * own time, taking the user id from the "userId" claim rather than from the request. Where an
 * action catches a service BaseException, it returns a 404 carrying that exception's code and
 * message. Actions without a try block let the exception propagate.
 */
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Apimanager_backend.Exceptions;
using Microsoft.AspNetCore.Authorization;
using static Microsoft.Extensions.Logging.EventSource.LoggingEventSource;

namespace Apimanager_backend.Controllers
{
    /// <summary>
    /// With this template each action is reached by its method name, e.g. POST
    /// api/Package/AddPackage.
    /// </summary>
    [Route("api/[controller]/[action]")]
    [ApiController]
    public class PackageController : ControllerBase
    {
        private readonly IPackageService packageService;
        private readonly ILogger<PackageController> logger;

        public PackageController(IPackageService packageService, ILogger<PackageController> logger)
        {
            this.packageService = packageService;
            this.logger = logger;
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<PackageInfoDto>>> AddPackage(AddPackageDto addPackageDto)
        {
            // There is no try block here, so a BaseException from the service leaves this action
            // instead of becoming a 404.
            var p =await packageService.AddPackageAsync(addPackageDto);
            ResponseBase<PackageInfoDto> r = new(p);
            return Ok(r);
        }

        [HttpDelete]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<object>>> DeletePackage(int packageId)
        {
            try
            {
                await packageService.DeletePackageAsync(packageId);
                // No data to return if successful
                ResponseBase<object> r = new(null);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                // Every BaseException becomes a 404 whatever its cause; the code and message are
                // passed through so clients can tell cases apart.
                ResponseBase<object> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<PackageInfoDto>>> UpdatePackage(int packageId, UpdatePackageDto updatePackageDto)
        {
            try
            {
                var p = await packageService.UpdatePackageAsync(packageId, updatePackageDto);
                ResponseBase<PackageInfoDto> r = new(p);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                ResponseBase<PackageInfoDto> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }

        [HttpGet]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<PackageInfoDto>>> GetPackageInfo(int packageId)
        {
            try
            {
                var p = await packageService.PackageInfoByIdAsync(packageId);
                ResponseBase<PackageInfoDto> r = new(p);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                ResponseBase<PackageInfoDto> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }

        [HttpGet]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<List<PackageInfoDto>>>> GetPackageList(int pageIndex, int pageSize, bool desc)
        {
            var p = await packageService.GetAllPackagesAsync(pageIndex, pageSize, desc);
            ResponseBase<List<PackageInfoDto>> r = new(p);
            return Ok(r);
        }

        [HttpGet]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<List<UserPackage>>>> GetUserPackageList(int pageIndex, int pageSize, bool desc)
        {
            // First throws if the token has no "userId" claim, and int.Parse throws on a
            // non-numeric value. Because the id comes from the token, a caller can list only its
            // own packages.
            var userId = User.Claims.First(x => x.Type == "userId").Value;
            var p = await packageService.GetUserPackagesAsync(int.Parse(userId), pageIndex, pageSize, desc);
            ResponseBase<List<UserPackage>> r = new(p);
            return Ok(r);
        }

        [HttpGet]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<List<UserPackage>>>> GetUserPackageListAdmin(int userId, int pageIndex, int pageSize, bool desc)
        {
            // Unlike GetUserPackageList, the target user comes from the query, so an admin can
            // view any user's packages.
            var p = await packageService.GetUserPackagesAsync(userId, pageIndex, pageSize, desc);
            ResponseBase<List<UserPackage>> r = new(p);
            return Ok(r);
        }

        [HttpPost]
        [Authorize(Roles = "User")]
        public async Task<ActionResult<ResponseBase<UserPackage>>> UserPackageUpdate(int packageId, int day)
        {

            // day counts whole days, e.g. day=30 gives a 30-day TimeSpan for the service.
            TimeSpan offerTime = TimeSpan.FromDays(day);
            var userId = User.Claims.First(x => x.Type == "userId").Value;

            // Passes false as the last argument where UserPackageUpdateAdmin passes true; what
            // that flag changes is decided by the service.
            var p = await packageService.AddUserPackageTimeAsync(packageId, int.Parse(userId), offerTime, false);
            ResponseBase<UserPackage> r = new(p);
            return Ok(r);
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<UserPackage>>> UserPackageUpdateAdmin(int packageId, int userId, int day)
        {

            TimeSpan offerTime = TimeSpan.FromDays(day);
            var p = await packageService.AddUserPackageTimeAsync(packageId,userId ,offerTime ,true);
            ResponseBase<UserPackage> r = new(p);
            return Ok(r);
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<UserPackage>>> DecuteUserPackage(int packageId , int userId, int day)
        {

            try
            {
                // Uses the same day-to-TimeSpan conversion as the add actions, but sends the span
                // to the deduct call. This is the only time adjustment that catches BaseException.
                TimeSpan offerTime = TimeSpan.FromDays(day);
                var p = await packageService.DecuteUserPackageTimeAsync(packageId, userId, offerTime);
                ResponseBase<UserPackage> r = new(p);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                ResponseBase<UserPackage> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }

        }
    }
}
