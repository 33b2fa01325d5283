/*
 * Reads and updates named system configuration entries through ISystemConfigService. Each result
 * is wrapped in ResponseBase, and a service BaseException becomes a 404 carrying its code and
 * message. Only the update action has an Admin role attribute; the two read actions have no
 * Authorize attribute of their own.
 */
using Apimanager_backend.Dtos;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;
using Apimanager_backend.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Apimanager_backend.Controllers
{
  [Route("api/[controller]/[action]")]
    [ApiController]
    public class SystemConfigController : ControllerBase
    {
       
        private readonly ISystemConfigService systemConfigService;
        private readonly ILogger<SystemConfigController> logger; 
 

        public SystemConfigController(ISystemConfigService systemConfigService, ILogger<SystemConfigController> logger)
        {
            this.systemConfigService = systemConfigService;
            this.logger = logger;
        }

        [HttpPost]
        [Authorize(Roles = "Admin")]
        public async Task<ActionResult<ResponseBase<SystemConfig>>> UpdateSystemConfig([FromBody] UpdateSystemConfigDto updateSystemConfigDto)
        {
            try
            {
                // Both the config name and its new body come from the JSON body, and the updated
                // entry is returned in the response.
                var p = await systemConfigService.UpdateSystemConfig(updateSystemConfigDto.ConfigName, updateSystemConfigDto.ConfigBody);
                ResponseBase<SystemConfig> r = new(p);
                return Ok(r);
            }
            catch (BaseException ex) 
            {
                // A failed update also reports 404 regardless of what the exception's code says
                // went wrong.
                ResponseBase<SystemConfig> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }

        [HttpGet]
        public async Task<ActionResult<ResponseBase<SystemConfig>>> GetSystemConfig(string configName)
        {
            try
            {
                // configName is bound from the query string, e.g. GET
                // api/SystemConfig/GetSystemConfig?configName=...
                var p = await systemConfigService.GetSystemConfig(configName);
                ResponseBase<SystemConfig> r = new ResponseBase<SystemConfig>(p);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                ResponseBase<SystemConfig> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }

        [HttpGet]
        public async Task<ActionResult<ResponseBase<List<SystemConfig>>>> GetAllSystemConfig()
        {
            try
            {
                // Even this no-argument listing maps a BaseException to a 404 rather than
                // returning an empty list.
                var p= await systemConfigService.GetAllSystemConfig();
                ResponseBase<List<SystemConfig>> r = new ResponseBase<List<SystemConfig>>(p);
                return Ok(r);
            }
            catch (BaseException ex)
            {
                ResponseBase<List<SystemConfig>> r = new(ex.code, ex.message, null);
                return NotFound(r);
            }
        }
    }
}
