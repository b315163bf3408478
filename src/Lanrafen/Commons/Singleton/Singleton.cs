using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;

namespace Lanrafen.Commons.Singleton
{
    /// <summary>
    /// One shared instance of T for the whole process.
    /// </summary>
    public class Singleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }

    /// <summary>
    /// The launcher's configuration and hosting environment.
    /// </summary>
    public class SettingData
    {
        public IConfiguration configuration { get; private set; }

        public IWebHostEnvironment env { get; private set; }

        public void SetConfiguration(IConfiguration c)
        {
            configuration = c;
        }

        public void SetEnv(IWebHostEnvironment e)
        {
            env = e;
        }
    }
}
