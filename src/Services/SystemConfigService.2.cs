using Apimanager_backend.Config.CustomException;
using Apimanager_backend.DataAbstractLayer;
using Apimanager_backend.Models;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface ISystemConfigService
{
    Task<SystemConfig> UpdateSystemConfig(string configName, string configBody);
    Task<SystemConfig> GetSystemConfig(string configName);
    Task<List<SystemConfig>> GetAllSystemConfig();
}

public class SystemConfigService: ISystemConfigService
{
    private readonly ApimanagerDbContext _dbContext;

    public SystemConfigService(ApimanagerDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<SystemConfig> UpdateSystemConfig(string configName, string configBody)
    {
        var config = await _dbContext.SystemConfigs.FirstOrDefaultAsync(sysConfig => sysConfig.Name == configName);

        if (config is null)
            throw new SystemConfigNotFoundException();
        
        config.ConfigBody = configBody;
        await _dbContext.SaveChangesAsync();
        return config;
    }

    public async Task<SystemConfig> GetSystemConfig(string configName)
    {
        return await _dbContext.SystemConfigs.FirstOrDefaultAsync(sysConfig => sysConfig.Name == configName) ?? throw new SystemConfigNotFoundException();
    }
    public async Task<List<SystemConfig>> GetAllSystemConfig()
    {
        return await _dbContext.SystemConfigs.ToListAsync();
    }
}
