/*
 * Reads and updates named configuration rows in the EF Core context. Rows are looked up by
 * ConfigName, and an unknown name throws error 5006. Update only changes the body of an existing
 * row and never creates one. GetRegistConfig builds on GetSystemConfig by loading the row named
 * "Register" and deserializing its body as JSON with Newtonsoft.Json.
 */
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Apimanager_backend.Services
{
    public interface ISystemConfigService
    {
        Task<SystemConfig> UpdateSystemConfig(string configName, string configBody);
        Task<SystemConfig> GetSystemConfig(string configName);
        Task<List<SystemConfig>> GetAllSystemConfig();
        Task<RegistConfigDto> GetRegistConfig();
    }

    public class SystemConfigService: ISystemConfigService
    {
        private readonly ApiContext apiContext;
        private readonly ILogger<SystemConfigService> logger;

      
        public SystemConfigService(ApiContext apiContext, ILogger<SystemConfigService> logger) {
            this.apiContext = apiContext;
            this.logger = logger;
        }
        /// <summary>
        /// The body is stored as given, without parsing. A row that GetRegistConfig reads must
        /// therefore hold JSON that fits RegistConfigDto, or later reads fail to deserialize.
        /// </summary>
        public async Task<SystemConfig> UpdateSystemConfig(string configName, string configBody)
        {
            var config = await apiContext.SystemConfigs.FirstOrDefaultAsync(x => x.ConfigName == configName) ?? throw new BaseException(5006, "配置不存在");
            config.ConfigBody = configBody;
            apiContext.SystemConfigs.Update(config);
            await apiContext.SaveChangesAsync();
            return config;

        }
        public async Task<SystemConfig> GetSystemConfig(string configName)
        {
            var config=await apiContext.SystemConfigs.FirstOrDefaultAsync(x => x.ConfigName == configName) ?? throw new BaseException(5006, "配置不存在");
            return config;
        }
        public async Task<List<SystemConfig>> GetAllSystemConfig()
        {
            var configs=await apiContext.SystemConfigs.ToListAsync()?? throw new BaseException(5006, "配置不存在");
            return configs;
            
        }
        /// <summary>
        /// A missing "Register" row surfaces as the 5006 BaseException from GetSystemConfig.
        /// Malformed JSON in the body surfaces as a Newtonsoft exception.
        /// </summary>
        public async Task<RegistConfigDto> GetRegistConfig()
        {
            var config = await GetSystemConfig("Register");
            return JsonConvert.DeserializeObject<RegistConfigDto>(config.ConfigBody)!;
        }
    }

}
