/*
 * Talks JSON over HTTP to one base address, and relative paths such as "command" resolve against
 * it. Failures never escape: the PUT returns a success flag with text, and the GET returns
 * default, which is null for reference types.
 */
using mdthandler.dto.commands;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace mdthandler
{
    public class MdtHttpClient
    {
        private HttpClient httpClient;

        public MdtHttpClient(string address)
        {
            httpClient = new HttpClient { BaseAddress = new Uri(address) };
        }

        public async Task<(bool, string)> PutCommandAsync<T>(MdtCommand<T> command)
        {
            try
            {
                var response = await httpClient.PutAsJsonAsync("command", command);
                // The text is the response body on success, or else the status reason phrase, e.g.
                // "Bad Request" for 400.
                return (response.IsSuccessStatusCode, response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : response.ReasonPhrase);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }

        public async Task<T> GetAsync<T>(string path)
        {
            try
            {
                return await httpClient.GetFromJsonAsync<T>(path);
            }
            catch
            {
                return default;
            }
        }
    }
}
