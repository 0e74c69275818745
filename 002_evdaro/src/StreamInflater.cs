/*
 * Decompresses a Huffman-coded block stream read from a Stream. CopyInflated pumps an
 * InflateDecoder through an 81920-byte buffer into the output. The decoder reads a block header
 * and then serves bytes from that block until it ends. A BitReader supplies bits least-significant
 * first and also raw bytes, and a SlidingWindow keeps recent output so back-references can be
 * copied. Decoder state, including a partly copied match, survives between ReadDecompressed calls,
 * so output can be pulled in pieces of any size.
 */
using System;
using System.IO;

internal sealed class StreamInflater
{
	public static void CopyInflated(Stream input, Stream output)
	{
		byte[] buffer = new byte[81920];
		InflateDecoder decoder = new InflateDecoder(input);
		while (true)
		{
			int read = decoder.ReadDecompressed(buffer, 0, buffer.Length);
			// A zero return means the last block has been consumed.
			if (read <= 0)
			{
				break;
			}
			output.Write(buffer, 0, read);
		}
	}

	public sealed class InflateDecoder
	{
		private BitReader reader;
		private HuffmanTablePair tables;
		/// <summary>
		/// Once the block just read was marked final, the next header request reports end of stream
		/// instead of reading more bits.
		/// </summary>
		private bool isFinalBlock;
		private int storedRemaining;
		private long blockStartBits;
		private long blockEndBits;
		private bool endOfStream;
		/// <summary>
		/// This is the part of the current back-reference left uncopied when the caller's buffer
		/// filled up. The next ReadBlockData call finishes it first, using matchDistance.
		/// </summary>
		private int matchRemaining;
		private bool blockFinished;
		private SlidingWindow window = new SlidingWindow(32769);
		/// <summary>
		/// -1 means no block is open, which makes ReadDecompressed read a header.
		/// </summary>
		private int blockType = -1;
		private int matchDistance = -1;

		public InflateDecoder(Stream input) => reader = new BitReader(input);

		/// <summary>
		/// Fills the buffer one block at a time and returns fewer than count bytes only at end of
		/// stream. For example, with count 100 and 30 bytes left in the final block, it returns 30,
		/// and the next call returns 0.
		/// </summary>
		public int ReadDecompressed(byte[] buffer, int offset, int count)
		{
			if (count == 0 || endOfStream)
			{
				return 0;
			}

			int total = 0;
			while (total < count)
			{
				while (blockType < 0 && !endOfStream)
				{
					// ReadBlockHeader returns false only after the final block, and that becomes
					// endOfStream.
					endOfStream = !ReadBlockHeader();
				}

				if (endOfStream)
				{
					break;
				}

				int read = ReadBlockData(buffer, offset + total, count - total);
				if (read <= 0)
				{
					// A block that yields no bytes is used up, so dropping blockType forces a new
					// header on the next pass.
					blockType = -1;
				}
				else
				{
					total += read;
				}
			}
			return total;
		}

		/// <summary>
		/// Reads one final-flag bit and a 4-bit type. Type 8 is stored data with a masked 16-bit
		/// length, type 13 takes its tables from DeflateTables.hdg, and type 3 builds its tables
		/// from code lengths carried in the stream.
		/// </summary>
		private bool ReadBlockHeader()
		{
			if (isFinalBlock)
			{
				return false;
			}

			blockStartBits = reader.TotalBitsRead;
			isFinalBlock = reader.ReadBits(1) > 0;
			blockType = reader.ReadBits(4);

			if (blockType == 8)
			{
				// Stored data starts on a byte boundary, so the rest of the current byte is
				// discarded.
				reader.AlignToByte();
				storedRemaining = reader.ReadBits(16) ^ 22704;
				tables = null;
				// Setting blockFinished keeps ReadBlockData off the coded-symbol path; stored
				// blocks are driven by storedRemaining alone.
				blockFinished = true;
			}
			else if (blockType == 13)
			{
				storedRemaining = 0;
				tables = DeflateTables.hdg;
				blockFinished = false;
			}
			else if (blockType == 3)
			{
				HuffmanEntry[] literalEntries;
				HuffmanEntry[] distanceEntries;
				ReadDynamicTables(reader, out literalEntries, out distanceEntries);
				storedRemaining = 0;
				tables = DeflateTables.hdq(literalEntries, distanceEntries);
				blockFinished = false;
			}

			blockEndBits = reader.TotalBitsRead;
			return true;
		}

		/// <summary>
		/// Returns the number of bytes produced from the open block, at most count. Stored blocks
		/// copy raw bytes straight from the stream. Coded blocks first finish any pending match and
		/// then decode symbols: below 256 is a literal byte, 256 ends the block, and 257 to 285
		/// start a length/distance copy. Every output byte is also appended to the window.
		/// </summary>
		private int ReadBlockData(byte[] buffer, int offset, int count)
		{
			int start = offset;

			if (blockType == 8)
			{
				if (storedRemaining > 0)
				{
					int length = Math.Min(count, storedRemaining);
					reader.ReadStoredBytes(buffer, offset, length);
					window.AppendBytes(buffer, offset, length);
					storedRemaining -= length;
					count -= length;
					offset += length;
				}
			}
			else if (!blockFinished)
			{
				if (matchRemaining > 0)
				{
					CopyMatch(buffer, ref offset, ref count);
				}

				if (count > 0)
				{
					do
					{
						int symbol = DecodeSymbol(reader, tables.her);
						blockFinished = symbol == 256;
						if (blockFinished)
						{
							break;
						}

						if (symbol < 256)
						{
							buffer[offset++] = (byte)symbol;
							window.AppendByte((byte)symbol);
							count--;
							continue;
						}

						if (symbol <= 285)
						{
							int length = DecodeLength(reader, symbol);
							matchDistance = DecodeDistance(reader, tables.hes);
							// A distance must reach back only into bytes already produced and
							// still held; for example, after 10 output bytes, a distance of 11
							// throws InvalidDataException.
							if (matchDistance <= 0 || matchDistance > window.size || matchDistance > window.totalWritten)
							{
								throw new InvalidDataException();
							}
							// The full length is recorded first, so if count runs out part-way
							// through the copy, matchRemaining carries the rest into the next
							// call.
							matchRemaining = length;
							CopyMatch(buffer, ref offset, ref count);
						}
					}
					while (count > 0);
				}
			}

			blockEndBits = reader.TotalBitsRead;
			return offset - start;
		}

		/// <summary>
		/// Copies min(matchRemaining, count) bytes from matchDistance bytes back. When the length
		/// exceeds the distance, the source overlaps the output, so only distance bytes are fetched
		/// and then repeated. For example, distance 2 over history "ab" with length 5 emits
		/// "ababa".
		/// </summary>
		private void CopyMatch(byte[] buffer, ref int offset, ref int count)
		{
			int length = Math.Min(matchRemaining, count);
			byte[] history = window.CopyFromHistory(matchDistance, Math.Min(length, matchDistance));
			count -= length;
			matchRemaining -= length;

			while (length > history.Length)
			{
				Array.Copy(history, 0, buffer, offset, history.Length);
				offset += history.Length;
				length -= history.Length;
				// Appending each repeat keeps the window in step with the output, so later
				// back-references can see these bytes.
				window.AppendBytes(history, 0, history.Length);
			}

			Array.Copy(history, 0, buffer, offset, length);
			offset += length;
			window.AppendBytes(history, 0, length);
		}

		/// <summary>
		/// Decodes and discards up to count bytes in 1024-byte chunks and returns false if the
		/// stream ends first. A count of zero or less returns true at once.
		/// </summary>
		public bool SkipBytes(int count)
		{
			byte[] buffer = new byte[1024];
			int read;
			while (count > 0 && (read = ReadDecompressed(buffer, 0, Math.Min(1024, count))) > 0)
			{
				count -= read;
			}
			return count <= 0;
		}

		public void DrainOutput()
		{
			byte[] buffer = new byte[1024];
			while (ReadDecompressed(buffer, 0, 1024) > 0)
			{
			}
		}

		/// <summary>
		/// Walks the tree one bit at a time, following heq on 1 and hep on 0, until it reaches a
		/// node whose hen is set, then returns that node's heo. A null child means the bits match
		/// no code, so InvalidDataException is thrown.
		/// </summary>
		private static int DecodeSymbol(BitReader input, HuffmanNode node)
		{
			while (node != null && !node.hen)
			{
				node = (input.ReadBits(1) > 0) ? node.heq : node.hep;
			}
			if (node == null)
			{
				throw new InvalidDataException();
			}
			return node.heo;
		}

		/// <summary>
		/// DeflateTables.hdt supplies a base length and an extra-bit count for the symbol; the
		/// extra bits, read as an unsigned number, are added to the base.
		/// </summary>
		private static int DecodeLength(BitReader input, int symbol)
		{
			int baseLength, extraBits;
			DeflateTables.hdt(symbol, out baseLength, out extraBits);
			if (extraBits > 0)
			{
				return baseLength + input.ReadBits(extraBits);
			}
			return baseLength;
		}

		private static int DecodeDistance(BitReader input, HuffmanNode tree)
		{
			int symbol = DecodeSymbol(input, tree);
			// The distance symbol indexes the base table hdk and the extra-bit table hdl.
			int baseDistance = DeflateTables.hdk[symbol];
			int extraBits = DeflateTables.hdl[symbol];
			if (extraBits <= 0)
			{
				return baseDistance;
			}
			return baseDistance + input.ReadBits(extraBits);
		}

		/// <summary>
		/// Reads three counts: literal codes (5 bits + 257, so 257 to 288), distance codes (5 bits
		/// + 1, so 1 to 32) and code-length codes (4 bits + 4, so 4 to 19). The code-length lengths
		/// come 3 bits each in the order given by hdh, and slots that are not sent stay 0.
		/// </summary>
		private void ReadDynamicTables(BitReader input, out HuffmanEntry[] literalEntries, out HuffmanEntry[] distanceEntries)
		{
			int literalCount = input.ReadBits(5) + 257;
			int distanceCount = input.ReadBits(5) + 1;
			int codeLengthCount = input.ReadBits(4) + 4;
			int[] order = DeflateTables.hdh;
			int[] codeLengthLengths = new int[19];

			for (int i = 0; i < codeLengthCount; i++)
			{
				codeLengthLengths[order[i]] = input.ReadBits(3);
			}

			HuffmanNode codeLengthTree = DeflateTables.hdr(DeflateTables.hdo(codeLengthLengths));
			// Literal and distance lengths are decoded as one sequence, so a repeat may run from
			// the literal part into the distance part.
			int[] lengths = ReadCodeLengths(input, codeLengthTree, literalCount + distanceCount);

			literalEntries = new HuffmanEntry[literalCount];
			for (int j = 0; j < literalCount; j++)
			{
				literalEntries[j].Value = lengths[j];
			}
			DeflateTables.hdp(literalEntries);

			distanceEntries = new HuffmanEntry[distanceCount];
			for (int k = 0; k < distanceCount; k++)
			{
				distanceEntries[k].Value = lengths[k + literalCount];
			}
			DeflateTables.hdp(distanceEntries);
		}

		/// <summary>
		/// Symbols 0 to 15 are lengths; 16 repeats the previous length 3 to 6 times; 17 gives 3 to
		/// 10 zeros and 18 gives 11 to 138 zeros, relying on the array starting at zero. A run past
		/// count, or a 16 at the start, throws InvalidDataException.
		/// </summary>
		private static int[] ReadCodeLengths(BitReader input, HuffmanNode tree, int count)
		{
			int[] lengths = new int[count];
			for (int i = 0; i < count; i++)
			{
				int symbol = DecodeSymbol(input, tree);
				if (symbol < 16)
				{
					lengths[i] = symbol;
				}
				else if (symbol == 16)
				{
					int repeat = input.ReadBits(2) + 3;
					if (i == 0 || i + repeat > count)
					{
						throw new InvalidDataException();
					}
					for (int j = 0; j < repeat; j++)
					{
						lengths[i + j] = lengths[i - 1];
					}
					// The for loop adds one more, so i lands just after the run; for example, i=4
					// with repeat 3 fills slots 4 to 6, and the next pass starts at 7.
					i += repeat - 1;
				}
				else if (symbol == 17)
				{
					int zeros = input.ReadBits(3) + 3;
					if (i + zeros > count)
					{
						throw new InvalidDataException();
					}
					i += zeros - 1;
				}
				else if (symbol == 18)
				{
					int zeros = input.ReadBits(7) + 11;
					if (i + zeros > count)
					{
						throw new InvalidDataException();
					}
					i += zeros - 1;
				}
			}
			return lengths;
		}
	}

	/// <summary>
	/// Reads bits least-significant first, keeping the unread bits of fetched bytes in bitBuffer
	/// between calls. TotalBitsRead counts every bit consumed, including bits skipped by alignment
	/// and bytes read raw.
	/// </summary>
	private sealed class BitReader
	{
		private uint bitBuffer;
		private int bitPosition;
		private int bitCount;
		private Stream stream;

		internal long TotalBitsRead;

		internal BitReader(Stream input) => stream = input;

		internal int ReadBits(int count)
		{
			TotalBitsRead += count;

			// Fetches whole bytes until enough unread bits are buffered, placing each new byte
			// above the bits already held. At end of stream, ReadByte returns -1 and the checked
			// cast throws OverflowException.
			for (int missing = count - (bitCount - bitPosition); missing > 0; missing -= 8)
			{
				bitBuffer |= checked((uint)stream.ReadByte()) << bitCount;
				bitCount += 8;
			}

			// For example, with bitBuffer 0b1011 and bitPosition 1, ReadBits(2) returns (0b1011 >>
			// 1) & 0b11 = 1.
			int result = (int)(bitBuffer >> bitPosition) & ((1 << count) - 1);
			bitPosition += count;

			if (bitCount == bitPosition)
			{
				bitCount = bitPosition = 0;
				bitBuffer = 0u;
				return result;
			}

			// Shifting out consumed bytes keeps bitPosition below 8, so at most seven unread bits
			// carry over.
			if (bitPosition >= 8)
			{
				bitBuffer >>= bitPosition;
				bitCount -= bitPosition;
				bitPosition = 0;
			}

			return result;
		}

		/// <summary>
		/// Drops the rest of the current byte and counts the dropped bits, so the next read starts
		/// at the stream's next whole byte.
		/// </summary>
		internal void AlignToByte()
		{
			if (bitCount != bitPosition)
			{
				TotalBitsRead += bitCount - bitPosition;
			}

			bitCount = bitPosition = 0;
			bitBuffer = 0u;
		}

		/// <summary>
		/// Reads directly from the stream, bypassing the bit buffer, so it must follow AlignToByte;
		/// a short stream throws EndOfStreamException.
		/// </summary>
		internal void ReadStoredBytes(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = stream.Read(buffer, offset + total, count - total);
				if (read <= 0)
				{
					throw new EndOfStreamException();
				}
				total += read;
			}
			TotalBitsRead += total << 3;
		}
	}

	/// <summary>
	/// A circular buffer of recent output: position is the next write slot, and totalWritten counts
	/// every byte ever appended.
	/// </summary>
	private sealed class SlidingWindow
	{
		private byte[] buffer;
		private int position;

		internal int size;

		internal long totalWritten;

		internal SlidingWindow(int bufferSize)
		{
			size = bufferSize;
			buffer = new byte[bufferSize];
		}

		internal void AppendByte(byte value)
		{
			buffer[position++] = value;
			if (position >= size)
			{
				position = 0;
			}
			totalWritten++;
		}

		internal void AppendBytes(byte[] data, int offset, int count)
		{
			totalWritten += count;

			// A write at least as large as the window replaces it with the last size bytes and
			// resets position to 0.
			if (count >= size)
			{
				Array.Copy(data, offset + count - size, buffer, 0, size);
				position = 0;
				return;
			}

			// A write that passes the end is split; for example, size 10, position 8 and count 5
			// writes 2 bytes at 8–9 and 3 bytes at 0–2, leaving position at 3.
			if (position + count > size)
			{
				int firstPart = size - position;
				int secondPart = position + count - size;
				Array.Copy(data, offset, buffer, position, firstPart);
				Array.Copy(data, offset + firstPart, buffer, 0, secondPart);
				position = secondPart;
				return;
			}

			Array.Copy(data, offset, buffer, position, count);
			position += count;
			if (position == size)
			{
				position = 0;
			}
		}

		/// <summary>
		/// Returns length bytes starting distance bytes before position, wrapping to the array end
		/// when needed. For example, with size 10, position 2, distance 5 and length 5, the tail is
		/// 3, so slots 7–9 and then 0–1 are returned. CopyMatch never asks for more than distance
		/// bytes.
		/// </summary>
		internal byte[] CopyFromHistory(int distance, int length)
		{
			byte[] result = new byte[length];

			if (position >= distance)
			{
				Array.Copy(buffer, position - distance, result, 0, length);
			}
			else
			{
				int tail = distance - position;
				if (tail >= length)
				{
					Array.Copy(buffer, size - tail, result, 0, length);
				}
				else
				{
					Array.Copy(buffer, size - tail, result, 0, tail);
					Array.Copy(buffer, 0, result, tail, length - tail);
				}
			}
			return result;
		}
	}
}
