using System.Collections.Generic;
using FFmpeg.AutoGen.Bindings.DllImport;

namespace MelraLin.Video.FFmpeg.Encoder
{
	/// <summary>
	/// Gives access to the underlying FFmpeg stream.
	/// </summary>
	public interface IFFStream
	{
		/// <summary>
		/// Points into native FFmpeg memory; valid only while the owning stream exists.
		/// </summary>
		unsafe AVStream* Stream { get; }
	}

	/// <summary>
	/// Stream-scoped encode/write contract.
	/// </summary>
	public interface IFFStreamEncode : IFFStream
	{
		/// <summary>
		/// Encodes frame into a packet via the stream's codec context and writes it
		/// to the container.
		/// </summary>
		unsafe void EncodeAndWriteNewFrame(AVFrame* avFrame, AVRational frameTimeBase);
		/// <summary>
		/// Attaches one metadata entry to the frame before it is encoded.
		/// </summary>
		unsafe void SetFrameMetadata(AVFrame* frame, string key, string value);
		/// <summary>
		/// Attaches every entry of the dictionary to the frame.
		/// </summary>
		unsafe void SetFrameMetadata(AVFrame* frame, IDictionary<string, string> metadata);
	}

	/// <summary>
	/// Stream-scoped raw packet write contract.
	///
	/// This does not encode. It writes an already-constructed AVPacket.
	/// </summary>
	public interface IFFStreamRaw : IFFStream
	{
		/// <summary>
		/// Writes an existing encoded packet without creating or encoding a frame.
		/// </summary>
		unsafe void WritePacket(AVPacket* pkt, AVRational codecTimeBase);
		/// <summary>
		/// Declared here too so raw writers expose the same metadata calls as encoding streams.
		/// </summary>
		unsafe void SetFrameMetadata(AVFrame* frame, string key, string value);
		unsafe void SetFrameMetadata(AVFrame* frame, IDictionary<string, string> metadata);
	}
}
