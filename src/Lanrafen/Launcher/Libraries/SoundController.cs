/*
 * Plays a named system sound through PlaySound in winmm on Windows only.
 */
using System.Runtime.InteropServices;

namespace Lanrafen.Launcher.Libraries
{
    /// <summary>
    /// Plays Windows system sounds; elsewhere it does nothing.
    /// </summary>
    public static class SoundController
    {
        private const uint SND_ALIAS = 0x00010000;
        private const uint SND_ASYNC = 0x0001;

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern bool PlaySound(string sound, System.IntPtr module, uint flags);

        public static void PlaySoundAlias(string alias)
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // SND_ALIAS treats the string as a system-sound alias, and SND_ASYNC returns
                // without waiting for the sound to end; the result is ignored.
                PlaySound(alias, System.IntPtr.Zero, SND_ALIAS | SND_ASYNC);
            }
        }
    }
}
