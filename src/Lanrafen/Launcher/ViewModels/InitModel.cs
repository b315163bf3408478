/*
 * Layout model that adds a service status flag.
 */
namespace Lanrafen.Launcher.ViewModels
{
    public class InitModel : BaseLayoutModel
    {
        public bool serviceStatus;
    }
}
