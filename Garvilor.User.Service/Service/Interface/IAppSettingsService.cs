/*
 * Contract with one call, which loads the application settings.
 */
namespace Garvilor.User.Service.Service.Interface
{
    public interface IAppSettingsService
    {
        void LoadAppSettings();
    }
}
