/*
 * Extracts the average PSNR and SSIM scores from the text lines FFmpeg prints when it runs its
 * psnr and ssim filters. Each value starts as NaN and stays NaN, with an error logged, if its
 * summary line is missing or cannot be parsed. The literal inf becomes positive infinity, and
 * numbers are read with the invariant culture.
 */
using System.Globalization;
using MotionCatalyst.Logging;

namespace MelraLin.Video.FFmpeg;

public struct FFmpegPSNR
{
    public FFmpegPSNR(IReadOnlyCollection<string> output)
    {
        // Parse the output to extract the PSNR and SSIM values
        var psnrLine = output.FirstOrDefault(v => v.Contains("Parsed_psnr") && v.Contains("average:", StringComparison.OrdinalIgnoreCase));
        // Only the first summary line is used for each filter; the filters' warnings (e.g. mismatched
        // time bases) come before it and carry no score.
        var ssimLine = output.FirstOrDefault(v => v.Contains("Parsed_ssim") && v.Contains("All:", StringComparison.OrdinalIgnoreCase));
        PSNR = double.NaN;
        SSIM = double.NaN;

        // Example: "Parsed_psnr_0 <stuff> average:35.243028 mse_avg:19.37 <stuff>"
        if (psnrLine != null)
        {
            var avgIdx = psnrLine.IndexOf("average:", StringComparison.OrdinalIgnoreCase);
            if (avgIdx > -1)
            {
                // Takes the first space-separated token after the label; for the example line that
                // is "35.243028".
                var valueStr = psnrLine[(avgIdx + "average:".Length)..].Trim().Split(' ')[0];
                if (valueStr == "inf")
                {
                    PSNR = double.PositiveInfinity;
                }
                else if (double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedPsnr))
                {
                    PSNR = parsedPsnr;
                }
            }
        }
        // NaN here means no line matched or the token did not parse. The log then shows the line,
        // or nothing if no line matched.
        if (double.IsNaN(PSNR))
        {
            Log.Video.Error($"Failed to parse PSNR from: {psnrLine}");
        }

        // Example: "Parsed_ssim_1 <stuff> All:0.464478 (0.314451)"
        if (ssimLine != null)
        {
            var allIdx = ssimLine.IndexOf("All:", StringComparison.OrdinalIgnoreCase);
            if (allIdx > -1)
            {
                // For the example, the text after the label is "0.464478 (0.314451)". Cutting at
                // the parenthesis leaves "0.464478 ", whose trailing space NumberStyles.Float
                // allows, giving 0.464478. The value in parentheses is ignored.
                var valueStr = ssimLine[(allIdx + "All:".Length)..].Trim();
                var parenIdx = valueStr.IndexOf('(');
                if (parenIdx > -1)
                {
                    valueStr = valueStr[..parenIdx];
                }
                if (valueStr == "inf")
                {
                    SSIM = double.PositiveInfinity;
                }
                else if (double.TryParse(valueStr, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsedSsim))
                {
                    SSIM = parsedSsim;
                }
            }
        }
        if (double.IsNaN(SSIM))
        {
            Log.Video.Error($"Failed to parse SSIM from: {ssimLine}");
        }
    }

    public double PSNR { get; }

    public double SSIM { get; }
}
