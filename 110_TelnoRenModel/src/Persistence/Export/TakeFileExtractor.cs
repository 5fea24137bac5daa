/*
 * Packs a directory tree into a zip archive and unpacks an archive into a directory, with UTF-8
 * entry names. Packing deletes any existing archive file first and stores every file uncompressed
 * under its path relative to the source directory. Unpacking first deletes the whole target
 * directory and recreates it, so nothing that was there before survives.
 */
using System.IO.Compression;
using System.Text;

namespace TelnoRen.Model.Persistence.Export;

public static class TakeFileExtractor
{
	public static void CreateTakeFileFromFiles(FileInfo destTakeFile, DirectoryInfo dirWithFiles)
	{
		if (File.Exists(destTakeFile.FullName))
		{
			File.Delete(destTakeFile.FullName);
		}
		using FileStream archiveStream = new FileStream(destTakeFile.FullName, FileMode.Create);
		using ZipArchive zipArchive = new ZipArchive(archiveStream, ZipArchiveMode.Create, leaveOpen: true, Encoding.UTF8);
		IEnumerable<FileInfo> files = dirWithFiles.GetFiles("*.*", SearchOption.AllDirectories);
		foreach (FileInfo fileToCompress in files)
		{
			// A file D\sub\x.dat under source directory D becomes the entry sub\x.dat, so
			// extracting it recreates the same subfolders.
			string relativePath = Path.GetRelativePath(dirWithFiles.FullName, fileToCompress.FullName);
			using Stream entryStream = zipArchive.CreateEntry(relativePath, CompressionLevel.NoCompression).Open();
			using FileStream fileStream = fileToCompress.OpenRead();
			fileStream.CopyTo(entryStream);
		}
	}

	public static void ExtractAllFiles(FileInfo takeFile, DirectoryInfo extractToDir)
	{
		if (Directory.Exists(extractToDir.FullName))
		{
			Directory.Delete(extractToDir.FullName, recursive: true);
		}
		extractToDir.Create();
		using FileStream archiveStream = File.OpenRead(takeFile.FullName);
		using ZipArchive zipArchive = new ZipArchive(archiveStream, ZipArchiveMode.Read, leaveOpen: true, Encoding.UTF8);
		zipArchive.ExtractToDirectory(extractToDir.FullName, overwriteFiles: true);
	}
}
