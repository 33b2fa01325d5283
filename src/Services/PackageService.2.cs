using Apimanager_backend.Config.CustomException;
using Apimanager_backend.DataAbstractLayer;
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface IPackageService
{
    Task<PackageInfoDto> AddPackageAsync(AddPackageDto addPackageDto);
    Task<PackageInfoDto> UpdatePackageAsync(int packageId, UpdatePackageDto updatePackageDto);
    Task DeletePackageAsync(int packageId);
    Task<List<PackageInfoDto>> GetAllPackagesAsync(int pageIndex, int pageSize, bool desc);
    Task<PackageInfoDto> PackageInfoByIdAsync(int packageId);
    Task<List<UserPackage>> GetUserPackagesAsync(int userId);
    Task<UserPackage> AddUserPackageTimeAsync(int packageId, int userId, TimeSpan time, bool isAdmin);
    Task<UserPackage> DecuteUserPackageTimeAsync(int packageId, int userId, TimeSpan time);
}

public class PackageService: IPackageService
{
    private readonly ApimanagerDbContext _dbContext;
    private readonly IMapper _mapper;

    public PackageService(ApimanagerDbContext dbContext, IMapper mapper)
    {
        _dbContext = dbContext;
        _mapper = mapper;
    }

    public async Task<PackageInfoDto> AddPackageAsync(AddPackageDto addPackageDto)
    {
        var package = _mapper.Map<ApiPackage>(addPackageDto);
        
        await _dbContext.ApiPackages.AddAsync(package);
        await _dbContext.SaveChangesAsync();
        
        return _mapper.Map<PackageInfoDto>(package);
    }

    public async Task<PackageInfoDto> UpdatePackageAsync(int packageId, UpdatePackageDto updatePackageDto)
    {
        var package = await _dbContext.ApiPackages.FindAsync(packageId) ?? throw new PackageNotFoundException();
        
        _mapper.Map(updatePackageDto, package);
        await _dbContext.SaveChangesAsync();
        return _mapper.Map<PackageInfoDto>(package);
    }

    public async Task DeletePackageAsync(int packageId)
    {
        _dbContext.ApiPackages.Remove(await _dbContext.ApiPackages.FindAsync(packageId) ?? throw new PackageNotFoundException());
        await _dbContext.SaveChangesAsync();
    }

    public async Task<List<PackageInfoDto>> GetAllPackagesAsync(int pageIndex, int pageSize, bool desc)
    {
        if (pageIndex <= 0)
            pageIndex = 1;
        if (pageSize <= 0)
            pageSize = 30;
        
        var packages = await _dbContext.ApiPackages
            .Skip((pageIndex - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();
        
        if (desc)
            packages = packages.OrderByDescending(package => package.Id).ToList();
        
        return _mapper.Map<List<PackageInfoDto>>(packages);
    }

    public async Task<PackageInfoDto> PackageInfoByIdAsync(int packageId)
    {
        var package = await _dbContext.ApiPackages.FindAsync(packageId) ?? throw new PackageNotFoundException();
        
        return _mapper.Map<PackageInfoDto>(package);
    }

    public async Task<List<UserPackage>> GetUserPackagesAsync(int userId)
    {
        var packages = await _dbContext.UserPackages
            .Include(userPackage => userPackage.ApiPackage)
            .Where(userApi => userApi.UserId == userId)
            .ToListAsync();
        return packages;
    }

    public async Task<UserPackage> AddUserPackageTimeAsync(int packageId, int userId, TimeSpan time, bool isAdmin)
    {
        var apiPackage = await _dbContext.ApiPackages.FindAsync(packageId) ?? throw new PackageNotFoundException();
        if (isAdmin is false && (apiPackage.isActive is false || apiPackage.isOnSetalls is false))
            throw new PackageNotFoundException();
        
        var userPackages = await _dbContext.UserPackages.FirstOrDefaultAsync(userPackage => userPackage.ApiPackageId == packageId && userPackage.UserId == userId);
        
        if (userPackages is null)
        {
            userPackages = new UserPackage
            {
                ApiPackageId = packageId,
                UserId = userId,
                RemainingTime = TimeSpan.Zero,
                IsUnlimited = false,
                ValidMonths =  null
            };
            _dbContext.UserPackages.Add(userPackages);
        }
        
        userPackages.RemainingTime += time;
        userPackages.IsUnlimited = apiPackage.isUnlimited;
        userPackages.ValidMonths = apiPackage.validMonths;
        await _dbContext.SaveChangesAsync();
        return userPackages;
    }

    public async Task<UserPackage> DecuteUserPackageTimeAsync(int packageId, int userId, TimeSpan time)
    {
        var userPackages = await _dbContext.UserPackages.Include(userPackage => userPackage.ApiPackage)
            .FirstOrDefaultAsync(userPackage => userPackage.ApiPackageId == packageId && userPackage.UserId == userId);
        if (userPackages is null)
            throw new PackageNotFoundException();
        if (userPackages.ApiPackage.isActive is false)
            throw new PackageNotFoundException();
        
        userPackages.RemainingTime -= time;
        if (userPackages.RemainingTime < TimeSpan.Zero)
            userPackages.RemainingTime = TimeSpan.Zero;
        await _dbContext.SaveChangesAsync();
        return userPackages;
    }
}
