/*
 * Uploads a take file to Azure Data Lake Storage. The take is first loaded through TakeImporter,
 * using a TakeMigrator built over the same files service. Then a SAS token for that file name is
 * requested from the data-sharing API. A DataLakeServiceClient is built from the token, and the
 * file is uploaded together with its loaded data. Dispose releases only the instance's own
 * HttpClient.
 */
using TelnoRen.Model.Interfaces.DataSharing;
using TelnoRen.Model.Interfaces.Persistence.DB;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using TelnoRen.Model.DataSharing.Extensions;
using TelnoRen.Model.Persistence.Export;
using TelnoRen.Model.Persistence.Export.Migration;

namespace TelnoRen.Model.DataSharing;

public class DataSharingUploadModel : IDataSharingUploadModel
{
    /// <summary>
    /// bdc is the files service passed to the constructor; it is shared with the migrator and the
    /// importer.
    /// </summary>
    ITakeDataFilesService        bdc;
    private readonly HttpClient  _httpClient;
    private readonly TakeMigrator _takeMigrator;

    private const string DataApiBaseAddress = "https://api.datasharing.example";

    public DataSharingUploadModel(ITakeDataFilesService takeDataFilesService)
    {
        bdc            = takeDataFilesService;
        // The base address lets the relative "data/upload/token" path in GetDataLakeCredentials
        // resolve against the data-sharing API.
        _httpClient    = new HttpClient { BaseAddress = new Uri(DataApiBaseAddress) };
        _takeMigrator  = new TakeMigrator(bdc);
    }

    public async Task UploadTakeAsync(FileInfo takeFile)
    {
        // Loading runs before any network call, so if the file cannot be loaded and this throws,
        // no token is requested.
        var takeWithData = TakeImporter.LoadFromFile(takeFile, _takeMigrator, bdc);
        
        var (client, fileSystem) = await CreateDataLakeClientAsync(takeFile)
                                           .ConfigureAwait(false);

        // UploadFileAsync is an extension on the file system client that receives both the file
        // and its loaded take data.
        await client.GetFileSystemClient(fileSystem)
                    .UploadFileAsync(takeFile, takeWithData);
    }


    private async Task<(Uri Uri, string Sas, string FileSystem)> GetDataLakeCredentials(FileInfo takeFile)
    {
        // Posts a JSON body holding only the file name, e.g. {"fileName":"take1.tak"} for a file
        // named take1.tak.
        using var response = await _httpClient.PostAsJsonAsync("data/upload/token", new {fileName=takeFile.Name})
                                              .ConfigureAwait(false);
        // On a non-success status the default tuple is returned: a null Uri and null strings.
        if (!response.IsSuccessStatusCode)
            return default;

        var content = await response.Content.ReadAsStringAsync()
                                    .ConfigureAwait(false);

        // GetProperty throws KeyNotFoundException if any of the three properties is missing from
        // the response.
        var root = JsonSerializer.Deserialize<JsonElement>(content);

        var accountName = root.GetProperty("account_name").GetString();
        var sasUri      = root.GetProperty("sas_uri").GetString();
        var fileSystem  = root.GetProperty("file_system").GetString();

        var serviceUri = new Uri($"https://{accountName}.dfs.core.windows.net");

        return (serviceUri, sasUri!, fileSystem!);
    }

    private async Task<(Azure.Storage.Files.DataLake.DataLakeServiceClient, string)> CreateDataLakeClientAsync(
            FileInfo takeFile)
    {
        // Retries use exponential back-off up to five times, and the infinite network timeout
        // means a long transfer is never cut off by a per-request timeout.
        var options = new Azure.Storage.Files.DataLake.DataLakeClientOptions(Azure.Storage.Files.DataLake.DataLakeClientOptions.ServiceVersion.V2025_11_05)
        {
            Retry =
            {
                Mode               = Azure.Core.RetryMode.Exponential,
                NetworkTimeout     = Timeout.InfiniteTimeSpan,
                MaxRetries         = 5,
            }
        };

        var (uri, sas, fileSystem) = await GetDataLakeCredentials(takeFile)
                                              .ConfigureAwait(false);

        // The sas_uri value from the token response is used as the SAS credential for every call
        // this client makes.
        var credential = new Azure.AzureSasCredential(sas);

        var client = new Azure.Storage.Files.DataLake.DataLakeServiceClient(uri,
                                                                            credential,
                                                                            options);

        return (client, fileSystem);
    }

    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}
