using System;
using System.Collections.Generic;

namespace evdaro.Communication
{
	/// <summary>
	/// Cuts the bytes of one connection into frames: lines between delimiters or length-prefixed object frames.
	/// Keeps the bytes of a connection that do not yet form a whole frame. The framing rules are read from the
	/// settings on every call, so a change of delimiters applies to the next bytes.
	/// </summary>
	internal class StreamDecoder
	{
		/// <summary>
		/// Bytes kept while no line end has arrived; more than this is thrown away.
		/// </summary>
		internal const int MaxLineLength = 1024 * 1024;

		/// <summary>
		/// Largest object frame accepted; a larger length prefix means the stream is not in step.
		/// </summary>
		internal const int MaxObjectLength = 256 * 1024 * 1024;

		readonly Func<CommunicationSettings> settings;
		readonly List<byte> buffer = new List<byte>();

		public StreamDecoder(Func<CommunicationSettings> settings)
		{
			this.settings = settings;
		}

		/// <summary>
		/// Adds the bytes and returns each frame they complete: line contents without delimiters, or the payloads
		/// of object frames in Binary mode. Bytes that cannot belong to a frame (before a begin delimiter, or a
		/// too long line or bad length) are dropped and reported through <paramref name="dropped"/>.
		/// </summary>
		public List<byte[]> Push(byte[] data, Action<string> dropped)
		{
			var frames = new List<byte[]>();
			lock (buffer)
			{
				buffer.AddRange(data);
				var s = settings();
				if (s.SerializationMode == StreamSerializationModes.Binary)
					CutObjects(frames, dropped);
				else
					CutLines(CommunicationSettings.ToBytes(s.LineBeginDelimiter), CommunicationSettings.ToBytes(s.LineEndDelimiter), frames, dropped);
			}
			return frames;
		}

		/// <summary>
		/// A frame is a 4-byte little-endian length followed by that many bytes.
		/// </summary>
		void CutObjects(List<byte[]> frames, Action<string> dropped)
		{
			while (buffer.Count >= 4)
			{
				int length = buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
				if (length < 0 || length > MaxObjectLength)
				{
					buffer.Clear();
					dropped("Invalid object frame length " + length);
					return;
				}
				if (buffer.Count < 4 + length)
					return;
				frames.Add(buffer.GetRange(4, length).ToArray());
				buffer.RemoveRange(0, 4 + length);
			}
		}

		void CutLines(byte[] begin, byte[] end, List<byte[]> frames, Action<string> dropped)
		{
			if (begin.Length == 0 && end.Length == 0)
			{
				// Without delimiters every read is one line.
				if (buffer.Count > 0)
					frames.Add(buffer.ToArray());
				buffer.Clear();
				return;
			}

			while (true)
			{
				int start = 0;
				if (begin.Length > 0)
				{
					int found = IndexOf(begin, 0);
					if (found < 0)
					{
						// Nothing before a begin delimiter is a line; keep only what may be the start of one.
						int keep = Math.Min(buffer.Count, begin.Length - 1);
						buffer.RemoveRange(0, buffer.Count - keep);
						return;
					}
					buffer.RemoveRange(0, found);
					start = begin.Length;
				}

				int stop = end.Length > 0 ? IndexOf(end, start) : -1;
				if (begin.Length > 0)
				{
					// A new begin before the end means the earlier line lost its end: it is dropped. Without an end
					// delimiter a line runs up to the next begin.
					int next = IndexOf(begin, start);
					if (next >= 0 && (stop < 0 || next < stop))
					{
						if (end.Length > 0)
						{
							dropped("Line without end delimiter dropped");
						}
						else
						{
							frames.Add(buffer.GetRange(start, next - start).ToArray());
						}
						buffer.RemoveRange(0, next);
						continue;
					}
				}
				if (stop < 0)
				{
					if (buffer.Count > MaxLineLength)
					{
						buffer.Clear();
						dropped("Line longer than " + MaxLineLength + " bytes dropped");
					}
					return;
				}
				frames.Add(buffer.GetRange(start, stop - start).ToArray());
				buffer.RemoveRange(0, stop + end.Length);
			}
		}

		int IndexOf(byte[] pattern, int from)
		{
			for (int i = from; i <= buffer.Count - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && buffer[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
