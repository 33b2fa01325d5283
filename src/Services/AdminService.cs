/*
 * Implements administrator operations on user accounts over the EF Core context: ban and unban,
 * paged listing, creation, update, deletion, counting and role lookup. Each single-user write
 * loads the tracked entity by key, throws UserNotFoundException when it is absent, changes it and
 * saves in one SaveChangesAsync call. User creation checks name and email uniqueness, the role id
 * and the registration allow-list from ISystemConfigService before building the entity. Results
 * leave through AutoMapper as UserInfoDto.
 */
using Apimanager_backend.Config.CustomException;
using Apimanager_backend.Data;
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

namespace Apimanager_backend.Services;

public interface IAdminService
{
    public Task BanUserAsync(int userId);
    public Task UnbanUserAsync(int userId);
    public Task<List<UserInfoDto>> GetUsersAsync(int page, int pageSize, bool desc);
    public Task<UserInfoDto> CreateUserAsync(CreateUserDto user);
    public Task DeleteUserAsync(int userId);
    public  Task<UserInfoDto> UpdateUserAsync(int userId, AdminUpdateUserDto dto);
    public Task<int> UserCountAsync();
    public Task<List<UserRole>> GetRolesAsync();
}

public class AdminService: IAdminService
{
    private readonly ApiContext _dbContext;
    private readonly IMapper _mapper;
    private readonly ISystemConfigService _systemConfigService;

    public AdminService(ApiContext dbContext, IMapper mapper, ISystemConfigService systemConfigService)
    {
        _dbContext = dbContext;
        _mapper = mapper;
        _systemConfigService = systemConfigService;
    }
    
    public async Task BanUserAsync(int userId)
    {
        var user = await _dbContext.Users.FindAsync(userId) ?? throw new UserNotFoundException();
        user.IsBanned = true;
        await _dbContext.SaveChangesAsync();
    }
    
    public async Task UnbanUserAsync(int userId)
    {
        var user = await _dbContext.Users.FindAsync(userId) ?? throw new UserNotFoundException();
        user.IsBanned = false;
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Pages are 1-based, and a page or size of zero or less falls back to 1 and 30. For example,
    /// with page 3 and size 30 the query orders by Id, skips 60 rows and takes 30, so rows 61 to 90
    /// come back, or fewer past the end.
    /// </summary>
    public async Task<List<UserInfoDto>> GetUsersAsync(int page, int pageSize, bool desc)
    {
        if (page <= 0)
            page = 1;
        if (pageSize <= 0)
            pageSize = 30;
        
        var users = await (desc ? _dbContext.Users.OrderByDescending(user => user.Id) : _dbContext.Users.OrderBy(user => user.Id)).Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();
        
        if (desc)
            users = users.OrderByDescending(user => user.Id).ToList();
        
        return _mapper.Map<List<UserInfoDto>>(users);
    }

    public async Task<UserInfoDto> CreateUserAsync(CreateUserDto user)
    {
        if (await IsUsernameExist(user.Username))
            throw new UsernameExistException();
        
        if (await IsEmailExist(user.Email))
            throw new EmailExistException();

        // Only role ids 1 and 2 are accepted. Any other value, such as 3, throws before anything
        // is written.
        if (user.Role is not (1 or 2))
            throw new RoleNotFoundException();

        // The email must appear in the registration allow-list, the same rule AuthService applies
        // to self-registration.
        if ((await _systemConfigService.GetRegistConfig()).AllowEmails.Contains(user.Email) is false)
            throw new NotAllowEmailException();

        var userEntity = _mapper.Map<User>(user);
        userEntity.CreatedTime = DateTime.UtcNow;
        userEntity.UpdatedTime = DateTime.UtcNow;
        // New users start with the InitialBalance from the registration config, the same source as
        // the allow-list checked above.
        userEntity.UsageBalance = (await _systemConfigService.GetRegistConfig()).InitialBalance;
        userEntity.Roles = new List<UserRole>();
        // The role entity is loaded by the validated id and attached, so the save links the user
        // to an existing role row.
        userEntity.Roles.Add(await _dbContext.UserRoles.FindAsync(user.Role));

        await _dbContext.Users.AddAsync(userEntity);
        await _dbContext.SaveChangesAsync();
        
        return _mapper.Map<UserInfoDto>(userEntity);
    }

    public async Task DeleteUserAsync(int userId)
    {
        _dbContext.Users.Remove(await _dbContext.Users.FindAsync(userId) ?? throw new UserNotFoundException());
        await _dbContext.SaveChangesAsync();   
    }

    public async Task<UserInfoDto> UpdateUserAsync(int userId, AdminUpdateUserDto dto)
    {
        var user = await _dbContext.Users.FindAsync(userId) ?? throw new UserNotFoundException();
        
        // Copies the DTO's fields onto the tracked entity in place, and the change tracker then
        // writes only what changed. UpdatedTime is stamped after the mapping, so any value the
        // mapping set for it is overwritten.
        _mapper.Map(dto, user);
        user.UpdatedTime = DateTime.UtcNow;
        
        await _dbContext.SaveChangesAsync();
        return _mapper.Map<UserInfoDto>(user);
    }

    public async Task<int> UserCountAsync()
    {
        return await _dbContext.Users.CountAsync();
    }

    public async Task<List<UserRole>> GetRolesAsync()
    {
        return await _dbContext.UserRoles.ToListAsync();
    }

    /// <summary>
    /// Helper for the uniqueness checks. It is public but not part of IAdminService, so callers
    /// using the interface cannot reach it.
    /// </summary>
    public async Task<bool> IsUsernameExist(string username)
    {
        return await _dbContext.Users.AnyAsync(user => user.Username == username);
    }

    public async Task<bool> IsEmailExist(string email)
    {
        return await _dbContext.Users.AnyAsync(user => user.Email == email);
    }
}
