/*
 * Fetches the data-sharing definitions from a remote API once and keeps them in memory for later
 * calls. A failed request, a non-success status or an exception yields null, and because null is
 * never cached, the next call tries again. Dispose releases the HTTP client.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using System.Net.Http;
using System.Text.Json;
using MelraLin.MotionCatalyst.DomainModel.DataSharing.Definitions;

namespace TelnoRen.Model.DataSharing;

public class DataSharingDefinitionModel : IDataSharingDefinitionModel
{
    private const string DataApiBaseAddress = "https://api.telnoren.example";
    
    private readonly HttpClient _httpClient = new()
    {
        BaseAddress = new Uri(DataApiBaseAddress),
    };

    /// <summary>
    /// Property names match regardless of case, and enums are read from their names rather than
    /// their numbers.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new System.Text.Json.Serialization.JsonStringEnumConverter() }
    };

    private DataSharingDefinition? _currentDefinitions;
    
    public async Task<DataSharingDefinition?> GetDefinitions()
    {
        if (_currentDefinitions != null) return _currentDefinitions;
        try
        {
            using (var response = await _httpClient.GetAsync("data/collect/definitions").ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                    return null;
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                _currentDefinitions = JsonSerializer.Deserialize<DataSharingDefinition>(json, _jsonSerializerOptions);
            }
        }
        catch
        {
            // Any exception, including malformed JSON, leaves the cache empty so that a later call
            // retries.
            _currentDefinitions = null;
        }

        return _currentDefinitions;
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}
