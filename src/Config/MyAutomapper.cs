/*
 * Registers AutoMapper maps between entities and DTOs for users, APIs and packages: entities are
 * read into info DTOs, and create, register and update DTOs are written back onto entities.
 * PassHash is mapped explicitly from Password because AutoMapper pairs members by name.
 */
using Apimanager_backend.Dtos;
using Apimanager_backend.Models;
using AutoMapper;

namespace Apimanager_backend.Config
{
    public class MyAutomapper:Profile
    {
        public MyAutomapper()
        {
            CreateMap<User, UserInfoDto>();
            CreateMap<CreateUserDto, User>()
                .ForMember(dest => dest.PassHash, opt => opt.MapFrom(src => src.Password));
            CreateMap<RegisterRequestDto, User>()
                .ForMember(dest => dest.PassHash, opt => opt.MapFrom(src => src.Password));
            CreateMap<AdminUpdateUserDto, User>();
            CreateMap<Api, ApiInfoDto>();
            CreateMap<CreateApiInfo, Api>();
            CreateMap<UpdateApiDto, Api>();
            CreateMap<Apipackage, PackageInfoDto>();
            CreateMap<AddPackageDto, Apipackage>();
        }
    }
}
