/*
 * Decodes one bit at a time using an adaptive probability of a 0 held in 11 bits. Range is split
 * at bound, and Prob rises after a 0 and falls after a 1, each time by a 32nd of its gap.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip.Compression.RangeCoder
{
	struct BitDecoder
	{
		public const int kNumBitModelTotalBits = 11;
		public const uint kBitModelTotal = (1 << kNumBitModelTotalBits);
		const int kNumMoveBits = 5;
		
		uint Prob;
		
		public void Init()
		{
			Prob = kBitModelTotal >> 1;
		}
		
		public uint Decode(SevenZip.Compression.RangeCoder.Decoder rangeDecoder)
		{
			// At the start Range is 0xFFFFFFFF and Prob is 1024, so bound is 2097151 * 1024,
			// roughly half of Range.
			uint bound = (rangeDecoder.Range >> kNumBitModelTotalBits) * Prob;
			uint bit;
			if (rangeDecoder.Code < bound)
			{
				rangeDecoder.Range = bound;
				Prob += (kBitModelTotal - Prob) >> kNumMoveBits;
				bit = 0;
			}
			else
			{
				rangeDecoder.Range -= bound;
				rangeDecoder.Code -= bound;
				Prob -= Prob >> kNumMoveBits;
				bit = 1;
			}
			rangeDecoder.Normalize();
			return bit;
		}
	}
}
