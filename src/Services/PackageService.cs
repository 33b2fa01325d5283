/*
 * Manages packages and the time users hold them, all through the EF Core context, with AutoMapper
 * turning DTOs into entities and entities back into PackageInfoDto. Each write that runs in an
 * explicit transaction rolls back and rethrows on any exception, so a BaseException thrown for a
 * missing row leaves nothing saved. A user's hold on a package is one UserPackage row keyed by
 * package and user, whose ExpiryDate grows or shrinks by the given TimeSpan. Paged reads treat an
 * index or size of zero or less as page 1 and 30 rows.
 */
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Exceptions;
using Apimanager_backend.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services
{
    public interface IPackageService
    {
        Task<PackageInfoDto> AddPackageAsync(AddPackageDto addPackageDto);
        Task<PackageInfoDto> UpdatePackageAsync(int packageId, UpdatePackageDto updatePackageDto);
        Task DeletePackageAsync(int packageId);
        Task<List<PackageInfoDto>> GetAllPackagesAsync(int pageIndex, int pageSize, bool desc);
        Task<PackageInfoDto> PackageInfoByIdAsync(int packageId);
        Task<List<UserPackage>> GetUserPackagesAsync(int userId, int pageIndex, int pageSize, bool desc);
        Task<UserPackage> AddUserPackageTimeAsync(int packageId, int userId, TimeSpan time, bool isAdmin);
        Task<UserPackage> DecuteUserPackageTimeAsync(int packageId, int userId, TimeSpan time);
    }

    public class PackageService : IPackageService
    {

        private readonly ApiContext apiContext;
        private readonly ILogger<PackageService> logger;
        private readonly IMapper mapper;
        public PackageService(ApiContext apiContext, ILogger<PackageService> logger, IMapper mapper) {

            this.apiContext = apiContext;
            this.logger = logger;
            this.mapper = mapper;
        }
        /// <summary>
        /// The new Id is set on packageInfo by SaveChangesAsync, so the returned DTO carries it.
        /// </summary>
        public async Task<PackageInfoDto> AddPackageAsync(AddPackageDto addPackageDto)
        {

            var packageInfo = mapper.Map<Apipackage>(addPackageDto);
            apiContext.Apipackages.Add(packageInfo);
            await apiContext.SaveChangesAsync();
            return mapper.Map<PackageInfoDto>(packageInfo);
        }

        /// <summary>
        /// When isAdmin is false, the user's balance is charged for the time added; when isAdmin is
        /// true, the time is added free. Both changes are saved together or not at all.
        /// </summary>
        public async Task<UserPackage> AddUserPackageTimeAsync(int packageId, int userId, TimeSpan time,bool isAdmin)
        {
            await using var transaction = await apiContext.Database.BeginTransactionAsync();
            try
            {
                // Looked up before the package and user checks. A missing row is not an error
                // here; it selects the create path below.
                var userPackageInfo = await apiContext.UserPackages.FirstOrDefaultAsync(x => x.PackageId == packageId && x.UserId == userId);
              
                var packageInfo = await apiContext.Apipackages.FirstOrDefaultAsync(x => x.Id == packageId);

                if (packageInfo == null)
                {
                    throw new BaseException(4004, "套餐不存在");
                }
                // Error 2004 for an unknown user and 4004 for an unknown package are thrown inside
                // the try, so the transaction is rolled back before they reach the caller.
                var userInfo = await apiContext.Users.FirstOrDefaultAsync(x => x.Id == userId) ?? throw new BaseException(2004, "用户不存在");
                if (userPackageInfo == null)
                {
                    // A first grant starts counting from now, e.g. 30 days added at noon expires
                    // 30 days later at noon UTC.
                    userPackageInfo = new UserPackage()
                    {
                        PackageId = packageId,
                        UserId = userId,
                        ExpiryDate = DateTime.UtcNow + time,

                    };
                    apiContext.UserPackages.Add(userPackageInfo);
                }
                else
                {
                    // An existing row is extended from its stored expiry, e.g. expiry on the 10th
                    // plus 30 days gives the 40th day.
                    userPackageInfo.ExpiryDate += time;
                    apiContext.UserPackages.Update(userPackageInfo);
                }
                if (!isAdmin)
                {
                    // TimeSpan.Days counts whole days only, e.g. Price 2.5 and 30 days deducts 75,
                    // while 36 hours counts as 1 day and deducts 2.5.
                    userInfo.UsageBalance -= packageInfo.Price * time.Days;
                    apiContext.Users.Update(userInfo);
                }
                await apiContext.SaveChangesAsync();
                await transaction.CommitAsync();

                return userPackageInfo;
            }
            catch (Exception e)
            {
                await transaction.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Shortens an existing hold by time in one transaction. If no row matches the package and
        /// user, it throws 4004.
        /// </summary>
        public async Task<UserPackage> DecuteUserPackageTimeAsync(int packageId, int userId, TimeSpan time)
        {
            await using var transaction = await apiContext.Database.BeginTransactionAsync();
            try
            {
   
                var userPackage = await apiContext.UserPackages.FirstOrDefaultAsync(x => x.PackageId == packageId && x.UserId == userId) ?? throw new BaseException(4004, "套餐未找到");
                // Only the expiry moves, e.g. an expiry on the 40th minus 10 days gives the 30th.
                // The balance is left as it is.
                userPackage.ExpiryDate -= time;         
                apiContext.UserPackages.Update(userPackage);
            
                await apiContext.SaveChangesAsync();
                await transaction.CommitAsync();

                return userPackage;
            }
            catch (Exception e) { 
                await transaction.RollbackAsync();
                throw ;
            }
        }


        /// <summary>
        /// Soft delete: the row stays and only IsDeleted is set. An unknown id throws 4004 and
        /// rolls back.
        /// </summary>
        public async Task DeletePackageAsync(int packageId)
        {
            await using var transaction = await apiContext.Database.BeginTransactionAsync();
            try
            {
                var packageInfo = await apiContext.Apipackages.FirstOrDefaultAsync(x => x.Id == packageId) ?? throw new BaseException(4004, "套餐未找到");
                packageInfo.IsDeleted = true;
                apiContext.Apipackages.Update(packageInfo);
                await apiContext.SaveChangesAsync();
                await transaction.CommitAsync();
            }
            catch(Exception e)
            {
                transaction.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Returns one page of packages mapped to DTOs, ordered by Id.
        /// </summary>
        public async Task<List<PackageInfoDto>> GetAllPackagesAsync(int pageIndex,int pageSize,bool desc)
        {
            if (pageIndex <= 0)
                pageIndex = 1;
            if (pageSize <= 0)
                pageSize = 30;
            // The OrderBy sets the ascending default. When desc is true, the OrderByDescending
            // below becomes the sort order instead.
            IQueryable<Apipackage> packageInfo = apiContext.Apipackages.Where(x => true).OrderBy(x=>x.Id);
            if (desc)
            {
                packageInfo = packageInfo.OrderByDescending(x => x.Id);
            }
            // Page numbers start at 1, e.g. pageIndex 3 with pageSize 30 skips 60 rows and returns
            // rows 61 to 90.
            packageInfo = packageInfo.Skip((pageIndex - 1) * pageSize).Take(pageSize);
            var packageInfos = await packageInfo.ToListAsync();
            return mapper.Map<List<PackageInfoDto>>(packageInfos);
        }

        /// <summary>
        /// Returns one page of a user's UserPackage rows, not mapped to DTOs. An unknown user gives
        /// an empty list.
        /// </summary>
        public async Task<List<UserPackage>> GetUserPackagesAsync(int userId, int pageIndex, int pageSize, bool desc)
        {

            if (pageIndex <= 0)
                pageIndex = 1;
            if (pageSize <= 0)
                pageSize = 30;
            var query = apiContext.UserPackages.Where(x => x.UserId == userId);
            // Sorting comes before Skip and Take, so pages stay stable across calls.
            var userPackages = await (desc ? query.OrderByDescending(x => x.Id) : query.OrderBy(x => x.Id)).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToListAsync();
            
            return userPackages;
        }

        /// <summary>
        /// Unlike the paged list, an unknown id throws 4004.
        /// </summary>
        public async Task<PackageInfoDto> PackageInfoByIdAsync(int packageId)
        {
            var packageInfo = await apiContext.Apipackages.FirstOrDefaultAsync(x => x.Id == packageId) ?? throw new BaseException(4004, "套餐未找到");
            return mapper.Map<PackageInfoDto>(packageInfo);
        }

        /// <summary>
        /// Partial update: each null field in the DTO keeps the stored value, so only the fields
        /// that are sent change.
        /// </summary>
        public async Task<PackageInfoDto> UpdatePackageAsync(int packageId, UpdatePackageDto updatePackageDto)
        {
            await using var transaction = await apiContext.Database.BeginTransactionAsync();
            try
            {
                var packageInfo = await apiContext.Apipackages.FirstOrDefaultAsync(x => x.Id == packageId) ?? throw new BaseException(4004, "Success");
                // Name is a reference type, so ?? keeps the old name. The numeric fields below are
                // nullable and are unwrapped with Value only when set.
                packageInfo.Name = updatePackageDto.Name ?? packageInfo.Name;
                packageInfo.CallLimit = updatePackageDto.CallLimit == null ? packageInfo.CallLimit : updatePackageDto.CallLimit.Value;
                packageInfo.OneMinuteLimit = updatePackageDto.OneMinuteLimit == null ? packageInfo.OneMinuteLimit : updatePackageDto.OneMinuteLimit.Value;

                packageInfo.Price = updatePackageDto.Price == null ? packageInfo.Price : updatePackageDto.Price.Value;

                apiContext.Apipackages.Update(packageInfo);

                await apiContext.SaveChangesAsync();

                await transaction.CommitAsync();

                return mapper.Map<PackageInfoDto>(packageInfo);
            }
            catch(Exception e)
            {
                await transaction.RollbackAsync();
                throw;
            }
        }
    }
}
