/*
 * Declares native entry points for decoding compressed video frames and scaling them into a caller
 * buffer, plus the enums passed across that boundary. CreateVideoDecoder returns a decoder handle
 * through an out parameter, and DecodeVideoFrame reports the width, height and FrameFormat that
 * CreateVideoScaler takes as its source description. ScaleDecodedVideoFrame pairs a decoder handle
 * with a scaler handle, and each handle has its own Remove call.
 */
using System;
using System.Runtime.InteropServices;

internal enum VideoCodec
{
	Primary = 7,
	Secondary = 0x1B
}

[Flags]
internal enum ScalerFlags
{
	Nearest = 1,
	Bilinear = 2,
	Bicubic = 4,
	Area = 0x10,
	Lanczos = 0x20
}

internal enum FrameFormat
{
	Unknown = -1,
	Yuv420,
	Yuv422,
	Yuv444,
	Rgb24,
	Bgr24,
	Gray8,
	Rgba,
	Bgra,
	Nv12,
	Yuv420Ten = 0x1B,
	Yuv422Ten,
	Yuv444Ten,
	Rgb48
}

internal static class FfmpegHelperNative
{
	private const string LibraryName = "libffmpeghelper.dll";

	/// <summary>
	/// Every import declares Cdecl, so the native exports must use the C calling convention.
	/// </summary>
	[DllImport("libffmpeghelper.dll", EntryPoint = "create_video_decoder", CallingConvention = CallingConvention.Cdecl)]
	public static extern int CreateVideoDecoder(VideoCodec videoCodec, out IntPtr decoderHandle);

	[DllImport("libffmpeghelper.dll", EntryPoint = "remove_video_decoder", CallingConvention = CallingConvention.Cdecl)]
	public static extern void RemoveVideoDecoder(IntPtr decoderHandle);

	[DllImport("libffmpeghelper.dll", EntryPoint = "set_video_decoder_extradata", CallingConvention = CallingConvention.Cdecl)]
	public static extern int SetVideoDecoderExtradata(IntPtr decoderHandle, IntPtr extradata, int extradataLength);

	/// <summary>
	/// The compressed input is passed as a pointer and a length, so that memory must stay valid and
	/// unmoved for the whole call.
	/// </summary>
	[DllImport("libffmpeghelper.dll", EntryPoint = "decode_video_frame", CallingConvention = CallingConvention.Cdecl)]
	public static extern int DecodeVideoFrame(IntPtr decoderHandle, IntPtr rawBuffer, int rawBufferLength, out int frameWidth, out int frameHeight, out FrameFormat frameFormat);

	/// <summary>
	/// scaledBufferStride is the byte length of one destination row, which may be larger than the
	/// width times the pixel size.
	/// </summary>
	[DllImport("libffmpeghelper.dll", EntryPoint = "scale_decoded_video_frame", CallingConvention = CallingConvention.Cdecl)]
	public static extern int ScaleDecodedVideoFrame(IntPtr decoderHandle, IntPtr scalerHandle, IntPtr scaledBuffer, int scaledBufferStride);

	[DllImport("libffmpeghelper.dll", EntryPoint = "create_video_scaler", CallingConvention = CallingConvention.Cdecl)]
	public static extern int CreateVideoScaler(int sourceLeft, int sourceTop, int sourceWidth, int sourceHeight, FrameFormat sourceFormat, int scaledWidth, int scaledHeight, FrameFormat scaledFormat, ScalerFlags scaleQuality, out IntPtr scalerHandle);

	[DllImport("libffmpeghelper.dll", EntryPoint = "remove_video_scaler", CallingConvention = CallingConvention.Cdecl)]
	public static extern void RemoveVideoScaler(IntPtr scalerHandle);
}
