using System.Net.Http;
using System.Threading.Tasks;

namespace App
{
    /// <summary>
    /// Tells whether the internet can be reached: the check address answers with a success status.
    /// </summary>
    internal static class NetworkChecker
    {
        public static bool CheckConnection(int timeoutMilliseconds, int tries, string url)
            => CheckConnectionAsync(timeoutMilliseconds, tries, url).GetAwaiter().GetResult();

        public static async Task<bool> CheckConnectionAsync(int timeoutMilliseconds, int tries, string url)
        {
            using (var client = new HttpClient { Timeout = System.TimeSpan.FromMilliseconds(timeoutMilliseconds) })
            {
                for (int i = 0; i < tries; i++)
                {
                    try
                    {
                        using (var response = await client.GetAsync(url).ConfigureAwait(false))
                        {
                            if (response.IsSuccessStatusCode)
                                return true;
                        }
                    }
                    catch (HttpRequestException)
                    {
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            }

            return false;
        }
    }
}
