/*
 * Round-trips data through the lzma format of the xz tool and through FileUnCompress. Lzma packs
 * bytes with an external xz process. Unpack gives the packed bytes to a ClientFile as its data
 * stream and hands the file to a new FileUnCompress writing under root. It then pumps until
 * getReadyFile returns the file and terminates the unpacker.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Quatalio;
using Xunit;

namespace Quatalio.Tests
{
    [Collection("Program")]
    public class FileUnCompressTests
    {
        private readonly ServerFixture _fx;
        public FileUnCompressTests(ServerFixture fx) { _fx = fx; }

        public static byte[] Lzma(byte[] data)
        {
            // xz must be on PATH. Closing stdin below tells xz the input is complete so it can
            // finish the stream.
            Process xz = Process.Start(new ProcessStartInfo("xz", "--format=lzma -c") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            xz.StandardInput.BaseStream.Write(data, 0, data.Length);
            xz.StandardInput.Close();
            MemoryStream output = new MemoryStream();
            xz.StandardOutput.BaseStream.CopyTo(output);
            xz.WaitForExit();
            return output.ToArray();
        }

        private ClientFile Unpack(String root, byte[] packed)
        {
            XmlDocument doc = new XmlDocument();
            // Packed holds the compressed length. Size and Hash stay empty because only the status
            // and the output bytes are checked.
            doc.LoadXml("<File Name=\"/sub/out.bin\" Size=\"0\" Hash=\"\" Version=\"1\" Packed=\"" + packed.Length + "\" />");
            ClientFile file = new ClientFile(doc.DocumentElement);
            file.data = new MemoryStream(packed);
            FileUnCompress uncompress = new FileUnCompress(root);
            uncompress.addNewFile(file);
            ServerFixture.Pump(() => (file = uncompress.getReadyFile()) != null);
            uncompress.terminate(false);
            return file;
        }

        [Fact]
        public void UnpacksXzLzmaWithEndMarkerAndWithKnownSize()
        {
            // text with long and short repeats, and bytes that do not repeat
            Random random = new Random(7);
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < 20000; i++) text.Append(i % 7 == 0 ? random.Next().ToString("x") : "Zeile " + (i % 50) + " ");
            byte[] data = Encoding.UTF8.GetBytes(text.ToString()).Concat(Enumerable.Range(0, 70000).Select(i => (byte)random.Next(256))).ToArray();
            String root = Path.Combine(_fx.Temp, "unpack");
            byte[] packed = Lzma(data);
            // Bytes 5 to 12 of the lzma header hold the unpacked size. xz writes -1 there, meaning
            // the stream ends with an end marker.
            Assert.Equal(-1L, BitConverter.ToInt64(packed, 5));

            Assert.Equal(ClientFile.clientFileStatus.unpacked, Unpack(root, packed).getStatus());
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "sub", "out.bin")));

            // Writing the real length into the header tests the path where the size is known.
            Array.Copy(BitConverter.GetBytes((long)data.Length), 0, packed, 5, 8);
            Assert.Equal(ClientFile.clientFileStatus.unpacked, Unpack(root, packed).getStatus());
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(root, "sub", "out.bin")));

            // Cut in half, the input runs out mid-stream, so the file ends in the error status
            // with a message set.
            ClientFile cut = Unpack(root, packed.Take(packed.Length / 2).ToArray());
            Assert.Equal(ClientFile.clientFileStatus.error, cut.getStatus());
            Assert.NotNull(cut.errorMsg);
            // the failed file is not left open: the next download unpacks to the same place
            Assert.Equal(ClientFile.clientFileStatus.unpacked, Unpack(root, packed).getStatus());
        }
    }
}
