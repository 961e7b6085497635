/*
 * Keeps the range coder's Range and Code registers. Init loads five bytes into Code, and Normalize
 * refills one byte whenever Range drops below 2^24. BitDecoder and DecodeDirectBits both read and
 * shrink these same public fields.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip.Compression.RangeCoder
{
	class Decoder
	{
		public const uint kTopValue = (1 << 24);
		public uint Range;
		public uint Code;
		Stream Stream;
		
		public void Init(Stream stream)
		{
			Stream = stream;
			Range = 0xFFFFFFFF;
			Code = 0;
			// the first of the five bytes is always 0 and is shifted out
			for (int i = 0; i < 5; i++)
			Code = (Code << 8) | ReadByte();
		}
		
		uint ReadByte()
		{
			int b = Stream.ReadByte();
			// A missing byte throws, so truncated input ends the decode instead of producing
			// output.
			if (b < 0)
			throw new EndOfStreamException("LZMA: input ends too early");
			return (uint)b;
		}
		
		public void Normalize()
		{
			while (Range < kTopValue)
			{
				Code = (Code << 8) | ReadByte();
				Range <<= 8;
			}
		}
		
		public uint DecodeDirectBits(int numTotalBits)
		{
			uint result = 0;
			for (int i = numTotalBits; i > 0; i--)
			{
				// Direct bits have even odds: Range is halved and Code is compared against the
				// half.
				Range >>= 1;
				uint bit = 0;
				if (Code >= Range)
				{
					Code -= Range;
					bit = 1;
				}
				result = (result << 1) | bit;
				Normalize();
			}
			return result;
		}
	}
}
