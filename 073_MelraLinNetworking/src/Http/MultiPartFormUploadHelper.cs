/*
 * Builds a multipart/form-data body for uploading one file as a list of PostContentParts, each
 * pairing a precomputed byte length with a deferred async writer, so ContentLength is known before
 * any bytes are sent. The file section and the closing trailer share one random boundary, and
 * callers must run the writers in list order on one stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MelraLin.Azure.Core;
using MelraLin.FileSystem;
using MelraLin.Networking.Extensions;
using MelraLin.Utils.Extensions;

namespace MelraLin.Networking.Http
{
	public static class MultiPartFormUploadHelper
	{
		public static MultiPartUploadForm GenerateMultiPartUploadFormForFile(IFile srcFile)
		{
			// Format N gives 32 hex digits with no hyphens, so the boundary is ten hyphens plus 32
			// characters, 42 in all.
			var formDataBoundary = string.Format("----------{0:N}", Guid.NewGuid());

			IList<PostContentPart> postParts = new List<PostContentPart>();
			// The file section must come before the trailer, which closes the body.
			postParts.AddRange(GenerateFormFilePart(srcFile, formDataBoundary));
			postParts.AddRange(GenerateFormTrailer(formDataBoundary));

			return new MultiPartUploadForm()
			{
				ContentType = "multipart/form-data; boundary=" + formDataBoundary,
				PostContentParts = postParts,
				ContentLength = postParts.Sum(a => a.Length)
			};
		}

		public struct MultiPartUploadForm
		{
			public long ContentLength { get; internal set; }
			public string ContentType { get; internal set; }
			public IList<PostContentPart> PostContentParts { get; internal set; }
		}

		private static IEnumerable<PostContentPart> GenerateFormFilePart(IFile srcFile, string formDataBoundary)
		{
			var contentType = srcFile.Extension.GetMimeTypeFromFileExtension();
			// The header ends with a blank line (\r\n\r\n) so the file bytes follow directly as
			// the section body.
			var formItemHeader = "--" + formDataBoundary + "\r\n" +
			                     "Content-Disposition: form-data; name=\"File\"; filename=\"" + srcFile.Name + "\"" + "\r\n" +
								 "Content-Type: " + contentType + "\r\n\r\n";
			var formItemHeaderBytes = ToASCII(formItemHeader);
			// Length counts the header bytes plus srcFile.Length, so the file writer must emit
			// exactly that many bytes.
			yield return new PostContentPart()
			{
				WriteToStream = 
				(s, progress, ct) => WriteToStream(s, formItemHeaderBytes, progress, ct, srcFile),
				Length = formItemHeaderBytes.Length + srcFile.Length
			};
		}

		private static async Task WriteToStream(Stream s, byte[] formItemHeaderBytes, IProgress<IDataSendProgress> progress, CancellationToken ct, IFile srcFile)
		{
			await s.WriteAsync(formItemHeaderBytes, 0, formItemHeaderBytes.Length, ct);
			await srcFile.WriteFileToStreamWithProgress(s, progress, ct);
		}

		//Utility to generate multi part time from a name-value pair
		private static IEnumerable<PostContentPart> GenerateFormItem(string name, string value, string formDataBoundary)
		{
			var formItem =
				"--" + formDataBoundary + "\r\n" +
				"Content-Disposition: form-data; name=\"" + name + "\"" + "\r\n" + "\r\n" +
				value;

			var formItemHeaderBytes = ToASCII(formItem);

			yield return new PostContentPart()
			{
				WriteToStream = (s, progress, ct) => s.WriteAsync(formItemHeaderBytes, 0, formItemHeaderBytes.Length, ct),
				Length = formItemHeaderBytes.Length
			};
		}

		private static IEnumerable<PostContentPart> GenerateFormTrailer(string formDataBoundary)
		{
			//After dealing with the data payload from above, write the ending form boundary. A structure similar to this is needed for each form item
			var postTrailer = ToASCII("\r\n--" + formDataBoundary + "--\r\n");
			// The leading \r\n ends the file content before the closing boundary, which is marked
			// by the trailing --.
			yield return new PostContentPart()
			{
				WriteToStream = (s, progress, ct) => s.WriteAsync(postTrailer, 0, postTrailer.Length, ct),
				Length = postTrailer.Length
			};
		}

		private static byte[] ToASCII(string str)
		{
			// Each char becomes one byte, so the array length equals the string length, which the
			// Length fields rely on.
			var asciiBytes = new byte[str.Length];
			for (var i = 0; i < asciiBytes.Length; i++)
			{
				asciiBytes[i] = (byte) str[i];
			}

			return asciiBytes;
		}

		public struct PostContentPart
		{
			public long Length;
			/// <summary>
			/// Only the file part's writer passes the progress argument on; the header-only and
			/// trailer writers ignore it.
			/// </summary>
			public Func<Stream, IProgress<IDataSendProgress>, CancellationToken, Task> WriteToStream;
		}
	}
}
