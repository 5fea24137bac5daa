/*
 * Wraps the v3 licence endpoints of a JSON web service behind IApiClient. One HttpClient is built
 * in the constructor with a base address, a Basic authorization header and a JSON Accept header,
 * and every call shares it. Each method builds a relative request through BuildHttpRequestMessage,
 * sends it, reads the body as a string and deserializes it with Json.NET into the v3 DTOs. Bodies
 * are deserialized whatever the status code; only UpdateLicense hands the status back, as a bool.
 */
using Newtonsoft.Json;
using TelnoRen.Licensing.Core.Api.v3.Dto;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TelnoRen.Licensing.Core.Api
{
    public class ApiClient : IApiClient
    {
        /// <summary>
        /// Shared by every call, so its default headers go on each request and relative paths
        /// resolve against its BaseAddress.
        /// </summary>
        private readonly HttpClient _httpClient;

        /// <summary>
        /// apiUrl becomes the BaseAddress; by standard Uri resolution a trailing slash keeps the
        /// base's last path segment when an endpoint is appended.
        /// </summary>
        public ApiClient(string apiUrl ="https://licensing.example/")
        {
            _httpClient = GetHttpClient("1", "<API_PASSWORD>", apiUrl);
        }

       
        /// <summary>
        /// Lists the licences owned by userId, passed as a query string; the JSON array body
        /// becomes a List&lt;LicenseDto&gt;.
        /// </summary>
        public async Task<IEnumerable<LicenseDto>> GetAllUserLicenses(int userId)
        {
            var rq = BuildHttpRequestMessage($"api/v3/Licenses?ownerUserId={userId}", HttpMethod.Get);

            var response = await _httpClient.SendAsync(rq);
            var licenses = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<List<LicenseDto>>(licenses);
        }

        /// <summary>
        /// Blocking form of CreateLicenseAsync: the same POST and body, waiting on each task's
        /// Result.
        /// </summary>
        public CreateLicenseResultDto CreateLicense(CreateLicenseDto requestDto)
        {
            var rq = BuildHttpRequestMessage("api/v3/Licenses", HttpMethod.Post);
            // The whole CreateLicenseDto, email options included, is sent as UTF-8 JSON.
            rq.Content = new StringContent(JsonConvert.SerializeObject(requestDto), Encoding.UTF8, "application/json");

            var response =  _httpClient.SendAsync(rq).Result;
            var result = response.Content.ReadAsStringAsync().Result;

            return JsonConvert.DeserializeObject<CreateLicenseResultDto>(result);
        }

        public async Task<CreateLicenseResultDto> CreateLicenseAsync(CreateLicenseDto requestDto)
        {
            var rq = BuildHttpRequestMessage("api/v3/Licenses", HttpMethod.Post);
            rq.Content = new StringContent(JsonConvert.SerializeObject(requestDto), Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(rq);
            var result = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<CreateLicenseResultDto>(result);
        }

        /// <summary>
        /// Fetches one licence, with its id in the URL path.
        /// </summary>
        public async Task<LicenseDto> GetLicense(long licenseId)
        {
            var rq = BuildHttpRequestMessage($"api/v3/Licenses/{licenseId}", HttpMethod.Get);

            var response = await _httpClient.SendAsync(rq);
            var licenses = await response.Content.ReadAsStringAsync();

            return JsonConvert.DeserializeObject<LicenseDto>(licenses);
        }

        public async Task<bool> UpdateLicense(EditLicenseDto license)
        {
            // The id comes from license.License.Id, so a null License throws
            // NullReferenceException here, before any request is sent.
            var rq = BuildHttpRequestMessage($"api/v3/Licenses/{license.License.Id}", HttpMethod.Put);
            rq.Content = new StringContent(JsonConvert.SerializeObject(license), Encoding.UTF8, "application/json");

            var response = await _httpClient.SendAsync(rq);
            var result =  JsonConvert.DeserializeObject<LicenseDto>(await response.Content.ReadAsStringAsync());

            // The caller learns only success or failure; the parsed body is not returned.
            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Basic scheme: "user:password" is ASCII-encoded and then Base64-encoded. For example,
        /// user "a" and password "b" give "a:b" and the header value "Basic YTpi".
        /// </summary>
        private static HttpClient GetHttpClient(string userName, string password, string apiUrl)
        {
            var httpClient = new HttpClient { BaseAddress = new Uri(apiUrl) };

            var password_userName = $"{userName}:{password}";
            var encoded = Convert.ToBase64String(Encoding.ASCII.GetBytes(password_userName));

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encoded);
            httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return httpClient;
        }

        /// <summary>
        /// The endpoint stays relative; HttpClient joins it to BaseAddress when the request is
        /// sent.
        /// </summary>
        private HttpRequestMessage BuildHttpRequestMessage(string endpoint, HttpMethod method)
        {
            return new HttpRequestMessage(method, endpoint);
        }

    }
}
