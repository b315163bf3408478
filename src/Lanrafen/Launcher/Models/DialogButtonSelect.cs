/*
 * Names the button that a dialog reports to the OnClick callbacks of ShowDialog.
 */
namespace Lanrafen.Launcher.Models
{
    public enum DialogButtonSelect
    {
        Ok,
        Cancel,
        Change
    }
}
