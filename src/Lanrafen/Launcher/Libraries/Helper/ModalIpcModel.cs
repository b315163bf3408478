/*
 * Carries a show flag and a window id in public fields, with a parameterless constructor.
 */
namespace Lanrafen.Launcher.Libraries.Helper
{
    public class ModalIpcModel
    {
        public bool show;

        public int windowId;

        public ModalIpcModel() { }
    }
}
