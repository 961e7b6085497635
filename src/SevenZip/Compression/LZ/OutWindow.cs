/*
 * Keeps the last windowSize bytes of decoder output in a ring buffer for back-references. The
 * bytes are written to the output stream each time the buffer fills and on a final Flush.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip.Compression.LZ
{
	class OutWindow
	{
		byte[] Buffer;
		uint WindowSize;
		uint Pos;
		uint StreamPos;
		Stream Stream;
		public long TotalPos;
		
		public void Create(uint windowSize)
		{
			if (Buffer == null || WindowSize != windowSize)
			Buffer = new byte[windowSize];
			WindowSize = windowSize;
		}
		
		public void Init(Stream stream)
		{
			Stream = stream;
			Pos = 0;
			StreamPos = 0;
			TotalPos = 0;
		}
		
		public void Flush()
		{
			Stream.Write(Buffer, (int)StreamPos, (int)(Pos - StreamPos));
			if (Pos == WindowSize)
			Pos = 0;
			StreamPos = Pos;
		}
		
		public void PutByte(byte b)
		{
			Buffer[Pos++] = b;
			TotalPos++;
			if (Pos == WindowSize)
			Flush();
		}
		
		// distance 0 is the last byte written
		public byte GetByte(uint distance)
		{
			// Unsigned underflow wraps: e.g. WindowSize 4096, Pos 2, distance 5 gives 2^32-4, and
			// adding 4096 gives 4092.
			uint pos = Pos - distance - 1;
			if (pos >= WindowSize)
			pos += WindowSize;
			return Buffer[pos];
		}
		
		public void CopyBlock(uint distance, uint len)
		{
			// Rejects references to bytes never written or already overwritten.
			if (distance >= TotalPos || distance >= WindowSize)
			throw new InvalidDataException("LZMA: distance beyond the data");
			for (; len > 0; len--)
			PutByte(GetByte(distance));
		}
	}
}
