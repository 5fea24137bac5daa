/*
 * Picks a file name in a directory that is not yet taken, trying the plain name, then a
 * time-of-day suffix, then numbered variants of that.
 */
namespace TelnoRen.Utilities;

public static class FileNameUtils
{
    public static string GetUniqueFilePath(string directory, string fileName)
    {
        String nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
        String ext = Path.GetExtension(fileName);
        string fullPath = Path.Combine(directory, fileName);

        if (!File.Exists(fullPath))
            return fullPath;

        // Example: with report.csv taken at 14:30:05, report_143005.csv is tried next, then
        // report_143005_1.csv, report_143005_2.csv and so on.
        string timePart = DateTime.Now.ToString("HHmmss");
        string newName = $"{nameWithoutExt}_{timePart}{ext}";
        fullPath = Path.Combine(directory, newName);

        if (!File.Exists(fullPath))
            return fullPath;

        // Numbered names _1 through _999 are tried; the loop ends at the first free name or after
        // _999, and the last name built is returned.
        int attempt = 1;
        do
        {
            newName = $"{nameWithoutExt}_{timePart}_{attempt}{ext}";
            fullPath = Path.Combine(directory, newName);
            attempt++;
        }
        while (File.Exists(fullPath) && attempt < 1000);

        return fullPath;
    }

    /// <summary>
    /// Same search as GetUniqueFilePath, but the extension is appended as given, so it needs its
    /// leading dot, and only the file name is returned, not the combined path.
    /// </summary>
    public static string GetUniqueFileName(string directory, string baseFileName, string extension)
    {
        string fullPath = Path.Combine(directory, baseFileName + extension);

        if (!File.Exists(fullPath))
            return baseFileName + extension;

        string timePart = DateTime.Now.ToString("HHmmss");
        string newName = $"{baseFileName}_{timePart}{extension}";
        fullPath = Path.Combine(directory, newName);

        if (!File.Exists(fullPath))
            return newName;

        int attempt = 1;
        do
        {
            newName = $"{baseFileName}_{timePart}_{attempt}{extension}";
            fullPath = Path.Combine(directory, newName);
            attempt++;
        }
        while (File.Exists(fullPath) && attempt < 1000);

        return newName;
    }
}
