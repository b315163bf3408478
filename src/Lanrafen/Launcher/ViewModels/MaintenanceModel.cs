/*
 * Layout model that adds the maintenance page URL.
 */
namespace Lanrafen.Launcher.ViewModels
{
    public class MaintenanceModel : BaseLayoutModel
    {
        public string maintenance_url;
    }
}
