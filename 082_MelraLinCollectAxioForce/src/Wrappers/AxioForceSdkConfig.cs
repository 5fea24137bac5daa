/*
 * Builds the SDK's JSON configuration text by filling one pre-parsed composite format template
 * with a log level and a batching flag, using invariant culture.
 */
using System.Globalization;
using System.Text;

namespace MelraLin.Collect.AxioForce.Wrappers;

public static class AxioForceSdkConfig
{
    /// <summary>
    /// Doubled braces become literal JSON braces; {1} is written unquoted, so it must be a JSON
    /// boolean, while {0} sits inside quotes.
    /// </summary>
    private static readonly CompositeFormat Template = CompositeFormat.Parse(
        """
            {{
                "use_batched_processing": {1},
                "logging_level": "{0}",
                "firebase_api_key": "<firebase-api-key>",
                "firebase_project_id": "<firebase-project-id>",
                "firebase_storage_bucket": "<firebase-storage-bucket>",
                "firebase_enable": true,
                "disable_auto_tare": false
            }}
            """);

    public static string BuildJson(string logLevel, bool useBatchedProcessing)
    {
        // bool.ToString would give "True" or "False", which JSON does not accept, so lowercase
        // literals are chosen.
        var batchingToken = useBatchedProcessing ? "true" : "false";
        return string.Format(CultureInfo.InvariantCulture, Template, logLevel, batchingToken);
    }
}
