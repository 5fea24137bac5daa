/*
 * Sends a license verification request to the v3 endpoint of the licensing service and returns the
 * parsed reply. The caller supplies the HttpClient and, optionally, a base URL that replaces the
 * built-in default. VerifyAsync serializes the DTO as JSON, posts it, throws on a non-success
 * status, then deserializes the body.
 */
using JetBrains.Annotations;
using Newtonsoft.Json;
using TelnoRen.Licensing.Core.Api.v3.Dto;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TelnoRen.Licensing.Core.Api.v3
{
    public class LicenseCheckerV3
    {
        private readonly HttpClient _httpClient;
        private readonly string _licenseServiceUrl = "https://license-api.example";

        public LicenseCheckerV3(HttpClient httpClient, [CanBeNull] string licenseServiceUrl = null)
        {
            _httpClient = httpClient;
            // A null argument keeps the default from the field initializer.
            _licenseServiceUrl = licenseServiceUrl ?? _licenseServiceUrl;
        }

        public async Task<VerifyLicenseResultDto> VerifyAsync(VerifyLicenseDto dto)
        {
            // ServicePointManager is static, so this sets TLS 1.2 for the whole process on every
            // call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            //check if the license is valid based on the license string
            var uri = new Uri($"{_licenseServiceUrl}/api/v3/licenses/verify");
            var data = new StringContent(JsonConvert.SerializeObject(dto), Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(uri, data);
            // A non-2xx reply throws HttpRequestException here, before the body is read.
            response.EnsureSuccessStatusCode();

            var json = await response.Content.ReadAsStringAsync();
            return JsonConvert.DeserializeObject<VerifyLicenseResultDto>(json);
        }
    }
}
