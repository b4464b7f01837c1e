/*
 * Maps mostly by matching property names; only the user view map and the contact register map set
 * members by hand.
 */
using AutoMapper;
using Garvilor.User.Infrastructure.Entity;
using Garvilor.User.Service.Model;

namespace Garvilor.User.Service
{
    /// <summary>
    /// The maps that the services' Map and ProjectTo calls use.
    /// </summary>
    public class GarvilorProfile : Profile
    {
        public GarvilorProfile()
        {
            CreateMap<CompanyRegisterModel, Company>();
            CreateMap<Company, CompanyViewModel>();
            CreateMap<AgencyRegisterModel, Agency>();
            CreateMap<Agency, AgencyViewModel>();
            CreateMap<Province, ProvinceModel>();
            CreateMap<District, DistrictModel>();
            CreateMap<Ward, WardModel>();
            CreateMap<ApplicationUser, UserBasicViewModel>();
            CreateMap<ApplicationUser, ClinicViewModel>();
            // Each location id is copied into its *Id member and the name is read through the
            // navigation; AutoMapper null-checks MapFrom chains, so a missing navigation yields a
            // null name. Id converts from int to string.
            CreateMap<ApplicationUser, UserViewModel>()
                .ForMember(d => d.WardId, o => o.MapFrom(s => s.Ward))
                .ForMember(d => d.Ward, o => o.MapFrom(s => s.WardObject.Name))
                .ForMember(d => d.DistrictId, o => o.MapFrom(s => s.District))
                .ForMember(d => d.District, o => o.MapFrom(s => s.DistrictObject.Name))
                .ForMember(d => d.ProvinceId, o => o.MapFrom(s => s.Province))
                .ForMember(d => d.Province, o => o.MapFrom(s => s.ProvinceObject.Name));
            // Skipped because the source is a list of files while the entity holds a string, so
            // the entity's value has to be set outside this map.
            CreateMap<ContactRegisterModel, Contact>()
                .ForMember(d => d.Pharmacys, o => o.Ignore());
            CreateMap<Contact, ContactModel>();
        }
    }
}
