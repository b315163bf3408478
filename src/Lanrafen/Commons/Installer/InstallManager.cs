using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Models.Protocols;

namespace Lanrafen.Commons.Installer
{
    /// <summary>
    /// Asks the API which launcher version is current and where its package is.
    /// </summary>
    public class InstallManager
    {
        /// <summary>
        /// Returns (version, update_url) from the /api/app/version answer at url; an answer other
        /// than 200 throws ApiException.
        /// </summary>
        public async Task<(string, string)> CheckUpdateAsync(string url, CancellationToken ct)
        {
            using (var client = new HttpClient())
            {
                var response = await client.PostAsync(url, new StringContent("{}", Encoding.UTF8, "application/json"), ct);
                var body = await response.Content.ReadAsStringAsync(ct);
                if (response.StatusCode != HttpStatusCode.OK)
                {
                    throw ApiException.FromResponse(response.StatusCode, body);
                }
                var info = JsonUtility.ToObj<AppVersionInfo>(body);
                return (info.version, info.update_url);
            }
        }
    }
}
