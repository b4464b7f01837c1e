/*
 * Holds the database context and mapper that derived services, such as CompanyService, use for
 * queries and mapping.
 */
using AutoMapper;
using Garvilor.User.Infrastructure.Data;

namespace Garvilor.User.Service.Service
{
    public abstract class ServiceBase
    {
        protected GarvilorContext _context;
        protected IMapper _mapper;

        public ServiceBase(GarvilorContext context, IMapper mapper)
        {
            _context = context;
            _mapper = mapper;
        }
    }
}
