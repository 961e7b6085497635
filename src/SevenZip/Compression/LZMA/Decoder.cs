/*
 * Decompresses a raw LZMA stream. SetDecoderProperties reads the 5-byte header and must come
 * before Code, which resets every probability model. Code then loops, reading a literal, a match
 * or a repeated match from the range decoder and writing bytes through the OutWindow, until
 * outSize bytes are out or the end marker appears. Between iterations, state and rep0-rep3 record
 * what kinds of packets came last, and they select the models for the next bits.
 */
using System;using System.Net;using System.Diagnostics;using System.Windows.Forms;using System.Xml;using System.IO;using System.Drawing; using System.Threading;
namespace SevenZip.Compression.LZMA
{
	public class Decoder
	{
		const int kNumStates = 12;
		const int kNumPosBitsMax = 4;
		const int kNumLenToPosStates = 4;
		const int kNumPosSlotBits = 6;
		const int kNumAlignBits = 4;
		const uint kStartPosModelIndex = 4;
		const uint kEndPosModelIndex = 14;
		const int kNumFullDistances = 1 << ((int)kEndPosModelIndex / 2);
		const uint kMatchMinLen = 2;
		
		RangeCoder.Decoder RangeDecoder = new RangeCoder.Decoder();
		LZ.OutWindow OutWindow = new LZ.OutWindow();
		
		RangeCoder.BitDecoder[] IsMatch = new RangeCoder.BitDecoder[kNumStates << kNumPosBitsMax];
		RangeCoder.BitDecoder[] IsRep = new RangeCoder.BitDecoder[kNumStates];
		RangeCoder.BitDecoder[] IsRepG0 = new RangeCoder.BitDecoder[kNumStates];
		RangeCoder.BitDecoder[] IsRepG1 = new RangeCoder.BitDecoder[kNumStates];
		RangeCoder.BitDecoder[] IsRepG2 = new RangeCoder.BitDecoder[kNumStates];
		RangeCoder.BitDecoder[] IsRep0Long = new RangeCoder.BitDecoder[kNumStates << kNumPosBitsMax];
		RangeCoder.BitTreeDecoder[] PosSlotDecoder = new RangeCoder.BitTreeDecoder[kNumLenToPosStates];
		/// <summary>
		/// 128 - 14 = 114 bit models, shared by the reverse bit trees of slots 4 to 13.
		/// </summary>
		RangeCoder.BitDecoder[] PosDecoders = new RangeCoder.BitDecoder[kNumFullDistances - kEndPosModelIndex];
		RangeCoder.BitTreeDecoder AlignDecoder = new RangeCoder.BitTreeDecoder(kNumAlignBits);
		LenDecoder MatchLenDecoder = new LenDecoder();
		LenDecoder RepLenDecoder = new LenDecoder();
		RangeCoder.BitDecoder[] Literals;
		
		int LiteralContextBits;
		int LiteralPosBits;
		int PosBits;
		uint DictionarySize;
		
		// 5 bytes: (pb * 5 + lp) * 9 + lc, then the dictionary size, little-endian
		public void SetDecoderProperties(byte[] properties)
		{
			// The first byte must be below 225, the number of lc, lp and pb combinations.
			if (properties.Length < 5 || properties[0] >= 9 * 5 * 5)
			throw new InvalidDataException("LZMA: invalid properties");
			int d = properties[0];
			// E.g. 0x5D = 93 gives lc 93 % 9 = 3; the remaining 10 gives lp 0 and pb 2.
			LiteralContextBits = d % 9;
			d /= 9;
			LiteralPosBits = d % 5;
			PosBits = d / 5;
			DictionarySize = 0;
			for (int i = 0; i < 4; i++)
			DictionarySize |= (uint)properties[1 + i] << (8 * i);
			// 0x300 models per literal state, with 1 << (lc + lp) states; lc 3 and lp 0 give 6144.
			Literals = new RangeCoder.BitDecoder[0x300 << (LiteralContextBits + LiteralPosBits)];
		}
		
		static void InitAll(RangeCoder.BitDecoder[] models)
		{
			for (int i = 0; i < models.Length; i++)
			models[i].Init();
		}
		
		void Init()
		{
			InitAll(IsMatch);
			InitAll(IsRep);
			InitAll(IsRepG0);
			InitAll(IsRepG1);
			InitAll(IsRepG2);
			InitAll(IsRep0Long);
			InitAll(PosDecoders);
			InitAll(Literals);
			for (int i = 0; i < kNumLenToPosStates; i++)
			{
				PosSlotDecoder[i] = new RangeCoder.BitTreeDecoder(kNumPosSlotBits);
				PosSlotDecoder[i].Init();
			}
			AlignDecoder.Init();
			MatchLenDecoder.Init();
			RepLenDecoder.Init();
		}
		
		// outSize -1: up to the end marker
		public void Code(Stream inStream, Stream outStream, long inSize, long outSize, ICodeProgress progress)
		{
			Init();
			RangeDecoder.Init(inStream);
			// The window is at least 4096 bytes, even when the header asks for less.
			OutWindow.Create(Math.Max(DictionarySize, 1u << 12));
			OutWindow.Init(outStream);
			uint state = 0, rep0 = 0, rep1 = 0, rep2 = 0, rep3 = 0;
			uint posMask = (1u << PosBits) - 1;
			while (outSize < 0 || OutWindow.TotalPos < outSize)
			{
				// The low PosBits bits of the output position pick among the per-position models;
				// pb 2 gives 4 of them.
				uint posState = (uint)OutWindow.TotalPos & posMask;
				if (IsMatch[(state << kNumPosBitsMax) + posState].Decode(RangeDecoder) == 0)
				{
					// States 7 and up mean the last packet was a match, so the literal is coded
					// against the byte at rep0.
					DecodeLiteral(state >= 7, rep0);
					// After a literal, states 0-3 go to 0, states 4-9 drop by 3 and states 10-11
					// drop by 6.
					state = state < 4 ? 0 : (state < 10 ? state - 3 : state - 6);
					continue;
				}
				uint len;
				if (IsRep[state].Decode(RangeDecoder) == 1)
				{
					if (IsRepG0[state].Decode(RangeDecoder) == 0)
					{
						if (IsRep0Long[(state << kNumPosBitsMax) + posState].Decode(RangeDecoder) == 0)
						{
							// short rep: one byte from rep0
							state = state < 7 ? 9u : 11u;
							OutWindow.CopyBlock(rep0, 1);
							continue;
						}
					}
					else
					{
						uint distance;
						if (IsRepG1[state].Decode(RangeDecoder) == 0)
						distance = rep1;
						else
						{
							if (IsRepG2[state].Decode(RangeDecoder) == 0)
							distance = rep2;
							else
							{
								distance = rep3;
								rep3 = rep2;
							}
							rep2 = rep1;
						}
						// The chosen distance moves to rep0, and the ones before it shift down one
						// place.
						rep1 = rep0;
						rep0 = distance;
					}
					len = RepLenDecoder.Decode(RangeDecoder, posState);
					state = state < 7 ? 8u : 11u;
				}
				else
				{
					// A new match pushes the old distances down, dropping rep3.
					rep3 = rep2;
					rep2 = rep1;
					rep1 = rep0;
					len = MatchLenDecoder.Decode(RangeDecoder, posState);
					state = state < 7 ? 7u : 10u;
					rep0 = DecodeDistance(len);
					// The all-ones distance is the end marker; leaving the loop still reaches the
					// final flush.
					if (rep0 == 0xFFFFFFFF)
					break;
				}
				// Decoded lengths start at 0 for the shortest match of 2 bytes.
				OutWindow.CopyBlock(rep0, len + kMatchMinLen);
			}
			OutWindow.Flush();
		}
		
		void DecodeLiteral(bool matched, uint rep0)
		{
			uint pos = (uint)OutWindow.TotalPos;
			uint prevByte = OutWindow.TotalPos > 0 ? OutWindow.GetByte(0) : 0u;
			// Combines lp low bits of the position with the top lc bits of the previous byte; e.g.
			// lc 3, lp 0 and previous byte 0x41 give state 2.
			uint literalState = ((pos & ((1u << LiteralPosBits) - 1)) << LiteralContextBits) + (prevByte >> (8 - LiteralContextBits));
			uint offset = 0x300 * literalState;
			uint symbol = 1;
			if (matched)
			{
				// after a match the byte at rep0 picks the models until the first bit that differs
				uint matchByte = OutWindow.GetByte(rep0);
				while (symbol < 0x100)
				{
					uint matchBit = (matchByte >> 7) & 1;
					matchByte <<= 1;
					// The match bit picks the models at offset 0x100 or 0x200 for as long as the
					// decoded bits agree with it.
					uint bit = Literals[offset + ((1 + matchBit) << 8) + symbol].Decode(RangeDecoder);
					symbol = (symbol << 1) | bit;
					if (bit != matchBit)
					break;
				}
			}
			while (symbol < 0x100)
			symbol = (symbol << 1) | Literals[offset + symbol].Decode(RangeDecoder);
			OutWindow.PutByte((byte)symbol);
		}
		
		uint DecodeDistance(uint len)
		{
			// Lengths 0, 1, 2 and 3 or more each have their own slot tree.
			uint lenToPosState = Math.Min(len, kNumLenToPosStates - 1);
			uint posSlot = PosSlotDecoder[lenToPosState].Decode(RangeDecoder);
			// Slots 0-3 are the distance itself.
			if (posSlot < kStartPosModelIndex)
			return posSlot;
			int numDirectBits = (int)(posSlot >> 1) - 1;
			// E.g. slot 9 gives 3 extra bits on top of 0b11 << 3 = 24, so distances 24-31.
			uint distance = (2 | (posSlot & 1)) << numDirectBits;
			if (posSlot < kEndPosModelIndex)
			return distance + RangeCoder.BitTreeDecoder.ReverseDecode(PosDecoders, distance - posSlot - 1, RangeDecoder, numDirectBits);
			// Slots 14 and up read the middle bits directly and the low 4 bits through the align
			// tree.
			distance += RangeDecoder.DecodeDirectBits(numDirectBits - kNumAlignBits) << kNumAlignBits;
			return distance + AlignDecoder.ReverseDecode(RangeDecoder);
		}
	}
}
