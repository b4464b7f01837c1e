/*
 * Reads every row of the AppSettings table into a key-to-value dictionary and passes it to
 * AppSettingsUtil.SetAppSettings.
 */
using AutoMapper;
using Garvilor.User.Base.Utils;
using Garvilor.User.Infrastructure.Data;
using Garvilor.User.Service.Service.Interface;
using System.Linq;

namespace Garvilor.User.Service.Service
{
    public class AppSettingsService : ServiceBase, IAppSettingsService
    {
        public AppSettingsService(GarvilorContext context, IMapper mapper) : base(context, mapper)
        {
        }

        public void LoadAppSettings()
        {
            // ToDictionary throws if two rows share a key, so keys must be unique for loading to
            // succeed.
            var settings = _context.AppSettings.ToDictionary(x => x.Key, x => x.Value);
            AppSettingsUtil.SetAppSettings(settings);
        }
    }
}
