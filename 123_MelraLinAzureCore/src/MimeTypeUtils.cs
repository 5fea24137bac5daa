namespace MelraLin.Azure.Core
{
	public static class MimeTypeUtils
	{
		/// <summary>
		/// Gets the content type of an upload from its file extension (".mp4" or "mp4");
		/// an unknown extension gives "application/octet-stream".
		/// </summary>
		public static string GetMimeTypeFromFileExtension(this string extension)
		{
			return MimeKit.MimeTypes.GetMimeType("file." + (extension ?? string.Empty).TrimStart('.'));
		}
	}
}
