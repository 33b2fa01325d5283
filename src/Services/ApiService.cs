/*
 * Manages the API catalogue stored in the EF Core context: single lookup, creation, update,
 * deletion, activation toggles, paged listing and a count. Operations that target one API throw
 * ApiNotFoundException when no row has the id, and each result is mapped to ApiInfoDto through
 * AutoMapper. Single-API reads and updates load the ApiRequestExamples collection with the API,
 * while the paged list does not.
 */
using Apimanager_backend.Config.CustomException;
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface IApiService
{
    Task<ApiInfoDto> GetApiInfoAsync(int apiId);
    Task<ApiInfoDto> AddApiAsync(CreateApiInfo dto);
    Task DeleteApiAsync(int apiId);
    Task<ApiInfoDto> UpdateApiAsync(int apiId, UpdateApiDto dto);
    Task OnApiAsync(int apiId);
    Task OffApiAsync(int apiId);
    Task<List<ApiInfoDto>> GetApisAsync(int pageIndex, int pageSize, bool desc);
    Task<int> ApiCountAsync();
}

public class ApiService: IApiService
{
    private readonly ApiContext _dbContext;
    private readonly IMapper _mapper;
    
    public ApiService(ApiContext dbContext, IMapper mapper)
    {
        _dbContext = dbContext;
        _mapper = mapper;
    }
    
    public async Task<ApiInfoDto> GetApiInfoAsync(int apiId)
    {
        // Including the examples lets the mapped DTO carry them; without Include this query would
        // not load them.
        var api = await _dbContext.Apis.Include(i => i.ApiRequestExamples)
            .FirstOrDefaultAsync(api => api.Id == apiId);
        
        if(api == null)
            throw new ApiNotFoundException();
        
        return _mapper.Map<ApiInfoDto>(api);
    }

    public async Task<ApiInfoDto> AddApiAsync(CreateApiInfo dto)
    {
        var api = _mapper.Map<Api>(dto);
        await _dbContext.AddAsync(api);
        await _dbContext.SaveChangesAsync();
        // Mapping after the save lets the DTO carry values the database generated, such as the new
        // key.
        var apiInfo = _mapper.Map<ApiInfoDto>(api);
        return apiInfo;
    }
    
    public async Task DeleteApiAsync(int apiId)
    {
        _dbContext.Apis.Remove(await _dbContext.Apis.FindAsync(apiId) ?? throw new ApiNotFoundException());
        await _dbContext.SaveChangesAsync();
    }

    public async Task<ApiInfoDto> UpdateApiAsync(int apiId, UpdateApiDto dto)
    {
        // The examples are loaded and tracked before the DTO is mapped onto the entity, so the
        // mapping and the returned DTO both work on the stored collection.
        var api = await _dbContext.Apis.Include(i => i.ApiRequestExamples)
            .FirstOrDefaultAsync(api => api.Id == apiId) ?? throw new ApiNotFoundException();
        
        _mapper.Map(dto, api);
        
        await _dbContext.SaveChangesAsync();

        return _mapper.Map<ApiInfoDto>(api);
    }

    public async Task OnApiAsync(int apiId)
    {
        var api = await _dbContext.Apis.FindAsync(apiId) ?? throw new ApiNotFoundException();;
        // Setting a flag that already holds the value is harmless, because the save then has
        // nothing to write.
        api.IsActive = true;
        await _dbContext.SaveChangesAsync();
        return;
    }

    public async Task OffApiAsync(int apiId)
    {
        var api = await _dbContext.Apis.FindAsync(apiId) ?? throw new ApiNotFoundException();;
        api.IsActive = false;
        await _dbContext.SaveChangesAsync();
        return ;
    }

    public async Task<List<ApiInfoDto>> GetApisAsync(int pageIndex, int pageSize, bool desc)
    {
        // Uses the same paging rule as the user listing. For example, pageIndex 2 with pageSize 10
        // skips 10 rows and returns rows 11 to 20 in Id order.
        if (pageIndex <= 0)
            pageIndex = 1;
        if (pageSize <= 0)
            pageSize = 30;
        
        var apis = await (desc ? _dbContext.Apis.OrderByDescending(api => api.Id) : _dbContext.Apis.OrderBy(api => api.Id)).Skip((pageIndex - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();

        if (desc)
            apis = apis.OrderByDescending(user => user.Id).ToList();
        
        return _mapper.Map<List<ApiInfoDto>>(apis);
    }

    public async Task<int> ApiCountAsync()
    {
        return await _dbContext.Apis.CountAsync();
    }
}
