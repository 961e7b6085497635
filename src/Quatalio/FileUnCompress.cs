/*
 * Writes one ClientFile's in-memory data to disk under the root directory. The data is copied as
 * it is, or decoded first as an LZMA stream. run() uses the _file and _inList that come from
 * FileBase, and it drops the data once the output has been written.
 */
using System;using System.Diagnostics;using System.Net;using System.IO;using System.Text;using System.Xml;using System.Collections.Generic;using System.Security.Cryptography;using System.Threading;
namespace Quatalio
{
	class FileUnCompress:FileBase
	{
		public int unpackedCount;		
		public FileUnCompress(string rootdir) :base(rootdir){}
		
		/// <summary>
		/// The status is set to error first and changes to unpacked only at the end, so any
		/// exception on the way leaves the file marked failed, with errorMsg holding the message.
		/// </summary>
		protected override void run()
		{
			_file.setStatus(ClientFile.clientFileStatus.error);
			FileStream output=null;
			try
			{
				String filename=(_root+_file.getFilename()).Replace('/',Path.DirectorySeparatorChar);
				if (!Directory.Exists(Path.GetDirectoryName(filename)))
					Directory.CreateDirectory(Path.GetDirectoryName(filename));
				output=new FileStream(filename,FileMode.Create,FileAccess.Write);
				_file.data.Position=0;
				if (!_file.isPacked()) _file.data.CopyTo(output);
				else
				{
					// An .lzma header holds 5 property bytes and then an 8-byte little-endian
					// uncompressed size. For example, the size bytes 00 10 00 00 00 00 00 00 give
					// 0x1000 = 4096.
					byte[] properties=new byte[5];
					if (_file.data.Read(properties,0,5)!=5)
						throw (new Exception("input .lzma is too short"));
		                		
					SevenZip.Compression.LZMA.Decoder decoder=new SevenZip.Compression.LZMA.Decoder();
					decoder.SetDecoderProperties(properties);
			    
					long outSize=0;
					int v;
					for(int i=0;i<8;i++)
					{
						v=_file.data.ReadByte();
						if(v<0)
							throw (new Exception("Can't Read 1"));
						outSize |= ((long)v) << (8 * i);
					}
					// Every byte after the 13 header bytes counts as compressed input.
					long compressedSize=_file.data.Length-_file.data.Position;
					decoder.Code(_file.data,output,compressedSize,outSize,null);
				}
				output.Close();
				_file.data.Close();
				_file.data.Dispose();
				// After this, getPercent returns 0 for this file.
				_file.data=null;
				_file.setStatus(ClientFile.clientFileStatus.unpacked);
				unpackedCount++;
			}catch (Exception e){ _file.errorMsg=e.Message; if (output!=null) output.Close(); }
		}
		
		/// <summary>
		/// Returns progress in tenths of a percent: a data position of 500 against a getPLength()
		/// of 2000 gives 250.
		/// </summary>
		public int getPercent()
		{
			if (_file==null || _file.data == null || _file.getPLength()==0) return 0;
			return (int)(_file.data.Position*1000/_file.getPLength());
		}
		/// <summary>
		/// Holds the _inList lock while summing, so the sum is not taken while code holding the
		/// same lock changes the list.
		/// </summary>
		public long getQueueSize()
		{
			long size=0;lock (_inList)
			{
				foreach (ClientFile CF in _inList)
				{
					size+=CF.getPLength();
				}
			}
			return size;
		}
	}
}
