/*
 * Decodes a match length in three ranges chosen by two choice bits. The low and mid ranges have a
 * separate 3-bit tree for each position state, and the high range uses one shared 8-bit tree.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip.Compression.LZMA
{
	class LenDecoder
	{
		const int kNumPosStatesMax = 1 << 4;
		RangeCoder.BitDecoder Choice;
		RangeCoder.BitDecoder Choice2;
		RangeCoder.BitTreeDecoder[] LowCoder = new RangeCoder.BitTreeDecoder[kNumPosStatesMax];
		RangeCoder.BitTreeDecoder[] MidCoder = new RangeCoder.BitTreeDecoder[kNumPosStatesMax];
		RangeCoder.BitTreeDecoder HighCoder = new RangeCoder.BitTreeDecoder(8);
		
		public void Init()
		{
			Choice.Init();
			Choice2.Init();
			for (int posState = 0; posState < kNumPosStatesMax; posState++)
			{
				// Init rebuilds the trees, so it must run before any Decode.
				LowCoder[posState] = new RangeCoder.BitTreeDecoder(3);
				LowCoder[posState].Init();
				MidCoder[posState] = new RangeCoder.BitTreeDecoder(3);
				MidCoder[posState].Init();
			}
			HighCoder.Init();
		}
		
		// the length less the shortest match (2): 0-7 low, 8-15 mid, 16-271 high
		public uint Decode(SevenZip.Compression.RangeCoder.Decoder rangeDecoder, uint posState)
		{
			// E.g. Choice 1, Choice2 1 and tree value 5 give 21, which Decoder turns into a
			// 23-byte match.
			if (Choice.Decode(rangeDecoder) == 0)
			return LowCoder[posState].Decode(rangeDecoder);
			if (Choice2.Decode(rangeDecoder) == 0)
			return 8 + MidCoder[posState].Decode(rangeDecoder);
			return 16 + HighCoder.Decode(rangeDecoder);
		}
	}
}
