/*
 * Exercises the checker's passes against files and signed lists published under the fixture's web
 * root. Each test builds entries with Publish, signs them with List, writes them with Serve and
 * drives Program.checker through Run. Run treats the checker's private _command falling back to
 * Pause as the end of a pass. Every test sets Program's static L2Path, RSAPubKey and betaMode.
 * State is therefore shared through Program and the checker thread, and the steps within a test
 * depend on one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Quatalio;
using Xunit;

namespace Quatalio.Tests
{
    /// <summary>
    /// Drives Program.checker against the stand-in server with lists signed by the test's own key.
    /// </summary>
    [Collection("Program")]
    public class ClientCheckerTests
    {
        /// <summary>
        /// One 2048-bit key serves all tests. Its public half becomes Program.RSAPubKey, so lists
        /// signed here verify, while unsigned or edited lists fail.
        /// </summary>
        private static readonly RSACryptoServiceProvider Key = new RSACryptoServiceProvider(2048);
        private readonly ServerFixture _fx;
        private readonly String _server;

        public ClientCheckerTests(ServerFixture fx)
        {
            _fx = fx;
            // Publish appends entry names such as /system/l2.ini straight onto this path, so names
            // must start with a slash.
            _server = Path.Combine(fx.Root, "gameserver.example", "downloads", "client_stable");
            Program.RSAPubKey = Key.ToXmlString(false);
            Program.betaMode = false;
        }

        /// <summary>Puts the file on the server (packed with xz when asked) and returns its list entry.</summary>
        private String Publish(String name, String content, int version, String extra = "", bool packed = false)
        {
            // Size and Hash describe the unpacked bytes even when the file is packed. Packed
            // carries the length of the .lzma file written beside the plain path.
            byte[] data = Encoding.UTF8.GetBytes(content);
            String path = _server + name;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (packed) File.WriteAllBytes(path + ".lzma", FileUnCompressTests.Lzma(data));
            else File.WriteAllBytes(path, data);
            // Hash is the SHA-256 of the UTF-8 content in uppercase hex, with BitConverter's
            // dashes removed, giving 64 hex digits.
            String hash = BitConverter.ToString(SHA256.Create().ComputeHash(data)).Replace("-", "");
            // extra is inserted raw inside the element, so it must begin with a space, as the
            // Action and Target strings in the tests do.
            return "<File Name=\"" + name + "\" Size=\"" + data.Length + "\" Hash=\"" + hash + "\" Version=\"" + version + "\""
                + (packed ? " Packed=\"" + new FileInfo(path + ".lzma").Length + "\"" : "") + extra + " />";
        }

        public static String List(int version, bool sign, params String[] files)
        {
            XmlDocument doc = new XmlDocument();
            // Whitespace is kept so that the text returned is exactly the text that was signed.
            doc.PreserveWhitespace = true;
            doc.LoadXml("<files>\n<clientversion>" + version + "</clientversion>\n" + String.Join("\n", files) + "\n</files>");
            if (sign)
            {
                SignedXml signed = new SignedXml(doc);
                signed.SigningKey = Key;
                Reference reference = new Reference("");
                // The empty reference covers the whole document. The enveloped transform leaves
                // the Signature element appended below out of the digest.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                signed.AddReference(reference);
                signed.ComputeSignature();
                doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            }
            return doc.OuterXml;
        }

        private void Serve(int version, String list)
        {
            Directory.CreateDirectory(_server);
            // Both files are rewritten on each call, so a later Serve replaces whatever earlier
            // steps of the test saw.
            File.WriteAllText(Path.Combine(_server, "version.txt"), version.ToString());
            File.WriteAllText(Path.Combine(_server, "files.xml"), list);
        }

        /// <summary>Sets the command and waits until the pass has ended.</summary>
        private static ClientChecker.Status Run(ClientChecker.Command command)
        {
            Program.checker.setCommand(command);
            // Pump fails the test if _command has not returned to Pause within 60 seconds.
            ServerFixture.Pump(() => (ClientChecker.Command)ServerFixture.Field(Program.checker, "_command") == ClientChecker.Command.Pause);
            Thread.Sleep(100);
            return Program.checker.getStatus();
        }

        private String Client(String name)
        {
            return Program.L2Path + name;
        }

        [Fact]
        public void FullCheckLoadsTheClientAndFastCheckFindsWhatFullCheckRepairs()
        {
            Program.L2Path = Path.Combine(_fx.Temp, "client");
            // With slot 0 set to 1, the entry whose Action is Lang:0:de is the one copied to
            // lang.txt, as asserted after the FastCheck below.
            Program.LanguageSettings[0] = 1;
            String plain = "[Client]\nServer=127.0.0.1\n";
            String packed = String.Concat(Enumerable.Repeat("Spieldaten des Clients. ", 400));
            // The list holds a plain file, an lzma-packed file, two language variants sharing one
            // Target, and an entry with Action delete.
            Serve(1, List(1, true,
                Publish("/system/l2.ini", plain, 1),
                Publish("/system/data.bin", packed, 1, "", true),
                Publish("/system/lang_de.txt", "Sprache=Deutsch", 1, " Action=\"Lang:0:de\" Target=\"/system/lang.txt\""),
                Publish("/system/lang_en.txt", "Language=English", 1, " Action=\"Lang:0:en\" Target=\"/system/lang.txt\""),
                "<File Name=\"/system/old.dat\" Size=\"0\" Hash=\"\" Version=\"1\" Action=\"delete\" />"));

            Assert.Equal(ClientChecker.Status.Ready, Run(ClientChecker.Command.FullCheck));
            Assert.Equal(plain, File.ReadAllText(Client("/system/l2.ini")));
            Assert.Equal(packed, File.ReadAllText(Client("/system/data.bin")));
            // The full check leaves its own copy of files.xml in the client folder.
            Assert.True(File.Exists(Client("/files.xml")));

            // Two kinds of damage follow: a file the list marks for deletion, and a truncated
            // l2.ini.
            File.WriteAllText(Client("/system/old.dat"), "alt");
            File.WriteAllText(Client("/system/l2.ini"), "[Cli");
            // FastCheck removes the listed file and places the language file, but only reports the
            // truncated l2.ini as RequestFix. The FullCheck after it repairs that file.
            Assert.Equal(ClientChecker.Status.RequestFix, Run(ClientChecker.Command.FastCheck));
            Assert.False(File.Exists(Client("/system/old.dat")));
            Assert.Equal("Sprache=Deutsch", File.ReadAllText(Client("/system/lang.txt")));

            Assert.Equal(ClientChecker.Status.Ready, Run(ClientChecker.Command.FullCheck));
            Assert.Equal(plain, File.ReadAllText(Client("/system/l2.ini")));
            // After the repair, a second FastCheck finds nothing left to fix.
            Assert.Equal(ClientChecker.Status.Ready, Run(ClientChecker.Command.FastCheck));
        }

        [Fact]
        public void RefusesWhatItCannotTrustAndAsksForDownloadOrUpdate()
        {
            Program.L2Path = "";
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Der L2 Pfad ist leer!", Program.checker.errorText);

            Program.L2Path = Path.Combine(_fx.Temp, "missing");
            // A client folder that does not exist asks for a download, and the check does not
            // create the folder.
            Assert.Equal(ClientChecker.Status.RequestDownload, Run(ClientChecker.Command.FastCheck));
            Assert.False(Directory.Exists(Program.L2Path));

            Program.L2Path = Directory.CreateDirectory(Path.Combine(_fx.Temp, "branches")).FullName;
            String file = Publish("/data.txt", "Daten Version 1", 1);
            // List(1, false, ...) produces a list with no Signature element.
            Serve(1, List(1, false, file));
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Die Dateiliste ist nicht signiert!", Program.checker.errorText);

            // Size is changed from 15, the byte length of "Daten Version 1", to 16 after signing.
            // That breaks the digest, and the tampered list must not be stored as files.xml.
            Serve(1, List(1, true, file).Replace("Daten", "X").Replace("Size=\"15\"", "Size=\"16\""));
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Die Dateiliste entspricht nicht der Signatur!", Program.checker.errorText);
            Assert.False(File.Exists(Client("/files.xml")));

            // the server's file does not match its list entry: an error, not an endless repair
            Serve(1, List(1, true, Regex.Replace(file, "Hash=\"\\w+\"", "Hash=\"00\"")));
            // The text is cleared first, so the message checked below can only come from this
            // pass.
            Program.checker.errorText = "";
            // A hash of 00 never matches the served content, so the one file cannot be corrected.
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FullCheck));
            Assert.Equal("Einige Dateien (1) konnten nicht korregiert werden!", Program.checker.errorText);

            // A truncated stored list is reported as damaged. The next step keeps the XML well
            // formed but gives a clientversion that is not an integer.
            File.WriteAllText(Client("/files.xml"), "<files>\n<clientversion>1</client");
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Die Dateiliste ist beschädigt!", Program.checker.errorText);
            File.WriteAllText(Client("/files.xml"), "<files>\n<clientversion>1.</clientversion>\n</files>");
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Die Dateiliste enthält keine Clientversion!", Program.checker.errorText);

            // the self-update cannot be loaded
            File.Delete(Client("/files.xml"));
            // With the stored list removed, the served list's ValvoTor entry makes the pass fail
            // with the update download error.
            Serve(1, List(1, true, file, "<ValvoTor Version=\"0.0.0.0\" Hash=\"AA==\" />"));
            Assert.Equal(ClientChecker.Status.Error, Run(ClientChecker.Command.FastCheck));
            Assert.Equal("Fehler beim herunterladen des Valvotor-Updates!", Program.checker.errorText);

            File.Delete(Client("/files.xml"));
            Serve(1, List(1, true, file));
            Assert.Equal(ClientChecker.Status.Ready, Run(ClientChecker.Command.FullCheck));
            // Raising the server to version 2 with new content makes FastCheck ask for an update.
            // Update then fetches the file and stores the version 2 list.
            Serve(2, List(2, true, Publish("/data.txt", "Daten Version 2!", 2)));
            Assert.Equal(ClientChecker.Status.RequestUpdate, Run(ClientChecker.Command.FastCheck));
            Assert.Equal(ClientChecker.Status.Ready, Run(ClientChecker.Command.Update));
            Assert.Equal("Daten Version 2!", File.ReadAllText(Client("/data.txt")));
            Assert.Contains("<clientversion>2</clientversion>", File.ReadAllText(Client("/files.xml")));
        }

        [Fact]
        public void TerminateWhileAPassWaitsForTheServerEndsTheThread()
        {
            Program.L2Path = Directory.CreateDirectory(Path.Combine(_fx.Temp, "terminate")).FullName;
            // Port 0 lets the system choose a port. The listener accepts the connection but never
            // answers, so the checker's request stays open until Terminate.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Program.HTTPS = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            // The checker's private thread is taken before the pass so that its end can be
            // awaited.
            Thread thread = (Thread)ServerFixture.Field(Program.checker, "_thread");
            try
            {
                Program.checker.setCommand(ClientChecker.Command.FastCheck);
                // the window is closed while the server has not answered yet; then the connection breaks
                using (TcpClient client = listener.AcceptTcpClient())
                    Program.checker.setCommand(ClientChecker.Command.Terminate);
                // The thread must end within 5 seconds even though its request was still open.
                Assert.True(thread.Join(5000));
            }
            finally
            {
                listener.Stop();
                // The URL goes back to the fixture's server, and a new ClientChecker replaces the
                // one whose thread has ended, so later tests have a running checker.
                Program.HTTPS = _fx.Url;
                Program.checker.setCommand(ClientChecker.Command.Terminate);
                Program.checker = new ClientChecker();
            }
        }
    }
}
