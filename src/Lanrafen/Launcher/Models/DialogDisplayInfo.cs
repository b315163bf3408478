/*
 * Carries what ShowDialog needs to present one dialog, with the DialogLevel and DialogType enums
 * picking its severity and form.
 */
using Lanrafen.Launcher.Libraries.Helper;

namespace Lanrafen.Launcher.Models
{
    /// <summary>
    /// As a struct, it is copied when passed, so edits made after passing it do not reach the
    /// callee.
    /// </summary>
    public struct DialogDisplayInfo
    {
        public DialogLevel level;
        public DialogType type;
        /// <summary>
        /// Nullable, so a dialog may have no parent window.
        /// </summary>
        public WindowType? parent;
        public string title;
        public string message;
        public string directory;
        public bool isDebug;
        public string iconUrl;
        public string btnOkKey;
        public bool appQuit;
        public string controlId;
    }
    public enum DialogLevel
    {
        Info,
        Warning,
        Error,
    }

    public enum DialogType
    {
        Confirm,
        Alert,
        DirectorySelect,
        SocialInfo,
        SocialDelete,
        Maintenance,
        CheckBoxConfirm,
        CheckBoxOn,
        CheckBoxOff
    }
}
