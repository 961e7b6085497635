/*
 * Runs a background worker that keeps a game client folder in line with a signed file list from a
 * download server, and can replace the running program with a newer signed build. The constructor
 * starts the worker, and callers drive it only through setCommand and read results through
 * getStatus, errorText and the public progress fields. Each pass compares the server version with
 * the list, verifies the list's XML signature, and then runs a fast check based on file existence
 * and size. A full check then passes files around a FileChecker, FileDownloader and FileUnCompress
 * cycle until each ends as good or failed. Every failure sets a Status, and the worker returns to
 * Pause until it gets the next command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Net;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography.Xml;

namespace Quatalio
{
    /// <summary>
    /// Owns one worker thread for its whole life. The thread is created and started in the
    /// constructor, and it ends when a Terminate command is seen.
    /// </summary>
    class ClientChecker
    {
        /// <summary>
        /// Values written only by the worker. RequestUpdate, RequestDownload, RequestFix, Error and
        /// Ready are end states of a pass, after which the worker pauses. PreCheck, FastCheck and
        /// FullCheck show which phase is running.
        /// </summary>
        public enum Status { Pause, PreCheck, FastCheck, FullCheck, RequestUpdate, RequestDownload, RequestFix, Error, Ready };
        /// <summary>
        /// Any value other than Pause or Terminate starts one pass of run. Update and FullCheck
        /// lead to a full check, while FastCheck only reports the state.
        /// </summary>
        public enum Command { Pause, FastCheck, Update, FullCheck, Terminate };
        /// <summary>
        /// Every File entry of the current list, rebuilt on each pass. The progress sums in the
        /// full-check loop are taken over this list.
        /// </summary>
        private List<ClientFile> allFiles = new List<ClientFile>();
        /// <summary>
        /// Entries removed by a delete action, plus entries accepted without a CRC check during
        /// Update or found good by the checker.
        /// </summary>
        private List<ClientFile> goodFiles = new List<ClientFile>();
        /// <summary>
        /// Entries that failed in checking, download or unpacking. A non-empty list at the end of a
        /// full check gives Status.Error.
        /// </summary>
        private List<ClientFile> errFiles = new List<ClientFile>();
        /// <summary>
        /// Started by the constructor, so a command can be given as soon as the object exists.
        /// </summary>
        private Thread _thread;

        /// <summary>
        /// Read and written by both threads. The worker sets it back to Pause at the end of every
        /// pass, which is how one command runs only once.
        /// </summary>
        private Command _command;
        // set by setCommand(Terminate); the worker's own writes of Pause cannot clear it
        private volatile bool _terminate;
        /// <summary>
        /// Read from other threads through getStatus while the worker changes it between phases.
        /// </summary>
        private Status _status;

        /// <summary>
        /// These three helpers are made new for each full check. Files pass between them inside
        /// run, through addNewFile and getReadyFile.
        /// </summary>
        private FileChecker checker;
        private FileDownloader downloader;
        private FileUnCompress uncompress;

        /// <summary>
        /// Client version of the first list that was loaded, with 0 meaning unset. In a full check,
        /// files whose entry version is above it are downloaded again even if their size matches.
        /// It is reset to 0 after each full check is queued.
        /// </summary>
        private int _oldVersion=0;

        /// <summary>
        /// Overwritten by most failures, but appended to when a full check ends with failed files.
        /// </summary>
        public String errorText;
        /// <summary>
        /// Progress values for the UI. They are sums of ClientFile.getULength values and of the
        /// helpers' counters, refreshed about every 100 ms during a full check.
        /// </summary>
        public long filesMbAll;
        public long filesMbChecked;
        public long filesMbToLoad;


        public Status getStatus()
        {
            return _status;
        }

        /// <summary>
        /// Only stores the command (a Terminate also in _terminate); the worker thread picks it up
        /// at its next check, which can be up to 100 ms later while paused, or after the current
        /// pass when busy.
        /// </summary>
        public void setCommand(Command cmd)
        {
            Program.LOGDEBUG("Checker: setCommand(" + cmd + ")");
            _command = cmd;
            // The separate flag keeps Terminate from being lost if the worker writes Pause into
            // _command at the same moment.
            if (cmd == Command.Terminate) _terminate = true;
        }


        /// <summary>
        /// Starts in Pause, so the new thread only sleeps until the first setCommand.
        /// </summary>
        public ClientChecker()
        {
            _command = Command.Pause;
            _thread = new Thread(new ThreadStart(run));
            _thread.Start();
        }

        /// <summary>
        /// One loop turn is one pass. Every path ends by setting _command to Pause, or by exiting
        /// on Terminate. The continue statements make the outer loop wait for the next command.
        /// </summary>
        private void run()
        {
            Program.LOGDEBUG("Checker: start");
            while (_command != Command.Terminate && !_terminate)
            {
                if (_command == Command.Pause)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // With no client path nothing can be checked, so the pass ends as an error.
                if (Program.L2Path == null || Program.L2Path == "")
                {
                    Program.LOGWARN("Checker: Der L2 Pfad ist leer!");
                    errorText = "Der L2 Pfad ist leer!";
                    _command = Command.Pause;
                    _status = Status.Error;
                    continue;
                }


                // hier: L2path auf existenz
                if (!Directory.Exists(Program.L2Path)) //pfad existiert nicht
                {
                    // Only FullCheck may create a missing client folder. Other commands report
                    // RequestDownload so the caller can decide what to do.
                    if (_command == Command.FullCheck) //soll erstellt werden 
                    {
                        Program.LOGDEBUG("Checker: erzeuge L2-Pfad");
                        Directory.CreateDirectory(Program.L2Path);
                    }
                    else //soll nicht erstellt werden => Download anfordern
                    {
                        _status = Status.RequestDownload;
                        _command = Command.Pause;
                        continue;
                    }
                }

                // Deleting the local list forces the code below to fetch a fresh files.xml from
                // the server.
                if (_command == Command.Update)
                {
                    Program.LOGDEBUG("Checker: lösche files.xml");
                    File.Delete(Program.L2Path + Path.DirectorySeparatorChar + "files.xml");
                }

                _status = Status.PreCheck;

                // hier: client-version auf dem server testen
                WebClient web = new WebClient();
                // Program.betaMode selects between two release channels. The same base URL is used
                // later by the FileDownloader.
                String webUrl = (Program.betaMode ? Program.HTTPS + "gameserver.example/downloads/client_beta" : Program.HTTPS + "gameserver.example/downloads/client_stable");
                Program.LOGDEBUG("Checker: Base-Url=" + webUrl);
                int serverVersion = 0;
                try
                {
                    // version.txt must hold a plain integer. A network failure or a parse failure
                    // both end the pass as an error.
                    serverVersion = int.Parse(web.DownloadString(webUrl + "/version.txt"));
                }
                catch (Exception e)
                {
                    _status = Status.Error;
                    _command = Command.Pause;
                    errorText = "Fehler beim testen der Client-Version!";
                    Program.LOGERROR("Checker: fehler beim download der Client-Version! (" + e.Message + ")");
                    continue;
                }
                Program.LOGDEBUG("Checker: server-version=" + serverVersion);

                // hier: aktuelle client-files/version laden
                String files = null;
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities in the list are not fetched while
                // it is parsed.
                xmldoc.XmlResolver = null;
                bool localfilesexists = false;
                // A saved local list is used as it is, and only a missing one is downloaded.
                // Because of this, an old list stays in use until Update deletes it.
                if (File.Exists(Program.L2Path + Path.DirectorySeparatorChar + "files.xml"))
                {
                    Program.LOGDEBUG("Checker: lade existierende files.xml");
                    StreamReader stream = File.OpenText(Program.L2Path + Path.DirectorySeparatorChar + "files.xml");
                    files = stream.ReadToEnd();
                    stream.Close();
                    localfilesexists = true;
                }
                else
                {
                    Program.LOGDEBUG("Checker: lade files.xml vom server herunter");
                    try
                    {
                        files = web.DownloadString(webUrl + "/files.xml");
                    }
                    catch (Exception e)
                    {
                        _status = Status.Error;
                        _command = Command.Pause;
                        errorText = "Fehler beim herunterladen der Dateiliste!";
                        Program.LOGERROR("Checker: Fehler beim herunterladen der Dateiliste! (" + e.Message + ")");
                        continue;
                    }
                }
                // The same RSA public key checks both the list signature and the signed
                // self-update further down.
                RSACryptoServiceProvider sp = new RSACryptoServiceProvider();
                sp.FromXmlString(Program.RSAPubKey);
                // The whitespace in the XML is part of what was signed, so it must be kept for
                // CheckSignature to succeed.
                xmldoc.PreserveWhitespace = true;
                try
                {
                    xmldoc.LoadXml(files);
                }
                catch (Exception e)
                {
                    Program.LOGERROR("Checker: Die Dateiliste ist beschädigt! (" + e.Message + ")");
                    errorText = "Die Dateiliste ist beschädigt!";
                    _command = Command.Pause;
                    _status = Status.Error;
                    continue;
                }
                // The client version is read before the signature is checked, so a version
                // mismatch is reported as RequestUpdate without any verification.
                XmlNodeList nosignversion = xmldoc.GetElementsByTagName("clientversion");
                int localversion;
                if (nosignversion.Count == 0 || !int.TryParse(nosignversion[0].InnerText, out localversion))
                {
                    Program.LOGERROR("Checker: Die Dateiliste enthält keine Clientversion!");
                    errorText = "Die Dateiliste enthält keine Clientversion!";
                    _command = Command.Pause;
                    _status = Status.Error;
                    continue;
                }
                // Example: if the first list seen is version 41 and the server reports 42, then
                // _oldVersion becomes 41 and the pass ends as RequestUpdate. Update then loads
                // list 42, and _oldVersion stays 41, so entries marked 42 are downloaded again.
                if (_oldVersion == 0)
                {
                    _oldVersion = localversion;
                }
                if (localversion != serverVersion)
                {
                    Program.LOGDEBUG("Checker: Die Server-Version weicht von der Listen-Version ab.");
                    _command = Command.Pause;
                    _status = Status.RequestUpdate;
                    continue;
                }

                SignedXml signed = new SignedXml(xmldoc);
                var sig = xmldoc.GetElementsByTagName("Signature");
                Program.LOGDEBUG("Checker: Teste Signatur der Dateiliste.");
                // Zero signatures or more than one are both rejected, so SignedXml below always
                // loads a single known element.
                if (sig.Count != 1)
                {
                    Program.LOGERROR("Checker: Die Dateiliste ist nicht signiert!");
                    errorText = "Die Dateiliste ist nicht signiert!";
                    _command = Command.Pause;
                    _status = Status.Error;
                    continue;
                }
                signed.LoadXml((XmlElement)sig[0]);
                if (!signed.CheckSignature(sp))
                {
                    Program.LOGERROR("Checker: Die Dateiliste entspricht nicht der Signatur!");
                    errorText = "Die Dateiliste entspricht nicht der Signatur!";
                    _command = Command.Pause;
                    _status = Status.Error;
                    continue;
                }

                // A downloaded list is written to disk only after its signature has been verified,
                // so a rejected list is never stored.
                if (!localfilesexists)
                {
                    Program.LOGDEBUG("Checker: Speichere files.xml");
                    StreamWriter stream2 = File.CreateText(Program.L2Path + Path.DirectorySeparatorChar + "files.xml");
                    stream2.Write(files);
                    stream2.Close();
                }


                // All three lists are cleared so results from an earlier pass do not carry over.
                allFiles.Clear();
                goodFiles.Clear();
                errFiles.Clear();
                // hier: dateiliste aufbauen
                Program.LOGDEBUG("Checker: Parse Dateiliste.");
                foreach (XmlNode file in xmldoc.GetElementsByTagName("File"))
                {
                    ClientFile clientFile = new ClientFile(file);
                    allFiles.Add(clientFile);
                }

                // hier: enthaltene valvotor-version prüfen
                sig = xmldoc.GetElementsByTagName("ValvoTor");
                Program.LOGDEBUG("Checker: Valvotor-Update.");
                // The self-update runs only when the list has exactly one ValvoTor element. Its
                // Version attribute is compared as a string with this assembly's full version.
                if (sig.Count == 1)
                {
                    String servervalvotorversion = sig[0].Attributes.GetNamedItem("Version").InnerText;
                    String currentvalvotorversion = GetType().Assembly.GetName().Version.ToString();
                    if (servervalvotorversion == currentvalvotorversion)
                    {
                        Program.LOGDEBUG("Checker: Valvotor ist aktuell (" + servervalvotorversion + ")");
                    }
                    else
                    {
                        Program.LOGDEBUG("Checker: Valvotor ist nicht aktuell (neu:" + servervalvotorversion + ", dieses:" + currentvalvotorversion + ")");
                        // The Hash attribute is Base64 and holds an RSA signature over the new
                        // executable, which is checked with SHA256 below.
                        byte[] Hash = Convert.FromBase64String(sig[0].Attributes.GetNamedItem("Hash").InnerText);
                        byte[] newvalvotor;
                        try
                        {
                            newvalvotor = web.DownloadData(Program.HTTPS+"gameserver.example/imocon4/valvotor.exe");
                        }
                        catch (Exception e)
                        {
                            _status = Status.Error;
                            _command = Command.Pause;
                            errorText = "Fehler beim herunterladen des Valvotor-Updates!";
                            Program.LOGERROR("Checker: Fehler beim herunterladen des Valvotor-Updates! (" + e.Message + ")");
                            continue;
                        }
                        if (sp.VerifyData(newvalvotor, CryptoConfig.MapNameToOID("SHA256"), Hash))
                        {
                            String file = Assembly.GetEntryAssembly().Location;
                            // Windows lets a running executable be renamed but not overwritten.
                            // The program therefore moves itself aside to valvotor_old.exe,
                            // deleting any earlier copy first, and writes the new build under the
                            // original path.
                            String newfile = Path.GetDirectoryName(file) + Path.DirectorySeparatorChar + "valvotor_old.exe";
                            Program.LOGDEBUG("Checker: rename " + file + " zu " + newfile);
                            File.Delete(newfile);
                            File.Move(file, newfile);
                            Program.LOGDEBUG("Checker: erstelle " + file + " neu.");
                            FileStream fs = File.Create(file);
                            fs.Write(newvalvotor, 0, newvalvotor.Length);
                            fs.Close();
                            ProcessStartInfo info = new ProcessStartInfo();
                            // A hidden cmd runs a single ping before it starts the new file, which
                            // gives this process a short moment to exit.
                            info.Arguments = "/C ping localhost -n 1 & \"" + file + "\"";
                            info.WindowStyle = ProcessWindowStyle.Hidden;
                            info.CreateNoWindow = true;
                            info.FileName = "cmd.exe";
                            // Terminate is set before exiting so that the worker loop stops as
                            // well.
                            _command = Command.Terminate;
                            Process.Start(info);
                            Application.Exit();
                        }
                        else
                        {
                            Program.LOGERROR("Checker: das gerade heruntergeladene Valvotor-Update hat den falschen Signaturhash!");
                            _command = Command.Pause;
                            _status = Status.Error;
                            continue;
                        }
                    }
                }
                // Fast check: uses only existence and size, with no content check. Entries with a
                // delete action are not counted as good or bad.
                _status = Status.FastCheck;

                int fastok = 0;
                int fastbad = 0;
                Program.LOGDEBUG("Checker: Starte Schnellcheck.");
                foreach (ClientFile file in allFiles)
                {
                    // A delete entry counts as handled only if the file existed and was removed. A
                    // failed delete is only logged.
                    if(file.getAction()=="delete")
                    {
                        if (File.Exists(Program.L2Path + file.getFilename()))
                        {
                            try
                            {
                                Program.LOGDEBUG("Checker: Lösche Datei:" + file.getFilename());
                                File.Delete(Program.L2Path + file.getFilename());
                                goodFiles.Add(file);
                            }
                            catch (Exception e)
                            {
                                Program.LOGWARN("Checker: Fehler beim Datei-löschen:" + e.Message);
                            }
                        }
                    }
                    //file existiert und hat richtige groesse=> gut
                    else if (File.Exists(Program.L2Path + file.getFilename()))
                    {
                        // Entries whose action is template count as present whatever their size.
                        if (new FileInfo(Program.L2Path + file.getFilename()).Length == file.getULength() || file.getAction()=="template")
                        {
                            file.setStatus(ClientFile.clientFileStatus.fastgood);
                            fastok++;
                            String action = file.getAction();
                            // The action form is Lang:index:name. Example: for Lang:2:xyz, index 2
                            // is looked up in Program.LanguageSettings, and the result is used to
                            // index Program.Languages. If that entry equals xyz, the file is
                            // copied to its target.
                            if(action != null && action.StartsWith("Lang:") && file.getTarget() != null)
                            {                                
                                String[] arr=action.Split(':');
                                int lang = Int32.Parse(arr[1]);
                                if(arr[2]==Program.Languages[Program.LanguageSettings[lang]])
                                {
                                    String newfile = (Program.L2Path + file.getTarget()).Replace('/', Path.DirectorySeparatorChar);
                                    // The copy is made only when the target is missing or its size
                                    // differs from this entry's size. The size is checked again
                                    // after the copy, and a mismatch is only logged.
                                    if(!File.Exists(Program.L2Path + file.getTarget()) || new FileInfo(Program.L2Path + file.getTarget()).Length!=file.getULength())
                                    {
                                        File.Copy(Program.L2Path + file.getFilename(), newfile, true);
                                        if (!File.Exists(Program.L2Path + file.getTarget()) || new FileInfo(Program.L2Path + file.getTarget()).Length != file.getULength())
                                        {
                                            Program.LOGWARN("Checker: Sprachabhängige Datei stimmt nicht");
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Program.LOGDEBUG("Checker: Datei hat die falsche Größe: " + file.getFilename());
                            file.setStatus(ClientFile.clientFileStatus.bad);
                            fastbad++;
                        }
                    }
                    else
                    {
                        Program.LOGDEBUG("Checker: Datei fehlt: " + file.getFilename());
                        file.setStatus(ClientFile.clientFileStatus.bad);
                        fastbad++;
                    }
                }
                Program.LOGDEBUG("Checker: Schnellcheck beendet. (" + fastok + " gut, " + fastbad + " schlecht)");

                // hier: entscheiden was gemacht werden muss
                if (_command == Command.FastCheck)
                {
                    // FastCheck only reports. RequestFix means at least one file is missing or has
                    // the wrong size, and nothing is downloaded.
                    if (fastbad > 0)
                        _status = Status.RequestFix;
                    else
                        _status = Status.Ready;
                    _command = Command.Pause;
                    continue;
                }

                // Update and FullCheck always go on to the full check. Any other command only
                // reaches it if the fast check found a bad file.
                if (fastbad > 0 || _command == Command.FullCheck || _command == Command.Update)
                {
                    Program.LOGDEBUG("Checker: Starte Fullcheck.");
                    _status = Status.FullCheck;
                    // Fresh helpers are made for each full check, with the downloader using the
                    // same release-channel base URL as the list.
                    checker = new FileChecker(Program.L2Path);
                    downloader = new FileDownloader(webUrl);
                    uncompress = new FileUnCompress(Program.L2Path);
                    foreach (ClientFile file in allFiles)
                    {
                        // Routing: a file with the right size and a version no newer than
                        // _oldVersion is checked by CRC, or accepted at once during Update. Every
                        // other entry is downloaded.
                        if (file.getAction() != "delete")
                        {
                            // korrekt: erstmal prüfen
                            if (File.Exists(Program.L2Path + file.getFilename()) && new FileInfo(Program.L2Path + file.getFilename()).Length == file.getULength() && file.getVersion() <= _oldVersion)
                            {
                                Program.LOGDEBUG("Checker: Datei existiert und hat die richtige Groesse und Version:" + file.getFilename());
                                if (_command == Command.Update)
                                {
                                    goodFiles.Add(file);

                                }
                                else
                                {
                                    checker.addNewFile(file);
                                }
                            }
                            // nicht korrekt: laden
                            else
                            {
                                Program.LOGDEBUG("Checker: Datei existiert aber hat die falsche Groesse oder die falsche Version:" + file.getFilename());
                                downloader.addNewFile(file);
                            }
                        }
                    }
                    // The version reference is used only for the routing above. Clearing it lets
                    // the next list that is loaded set it again.
                    _oldVersion = 0;
                    // Polling loop, about every 100 ms. It drains the ready files of each helper
                    // and passes each one on, until all three helpers are idle or a command ends
                    // the loop.
                    while (_command != Command.Pause)
                    {
                        ClientFile file = null;
                        do
                        {
                            // A file that fails the CRC check goes back to the downloader, so a
                            // file that is downloaded, unpacked and checked again can loop until
                            // it passes or gets an error status.
                            file = checker.getReadyFile();
                            if (file != null)
                            {
                                if (file.getStatus() == ClientFile.clientFileStatus.bad)
                                {
                                    Program.LOGDEBUG("Checker: Datei schlecht nach CRC-Check:" + file.getFilename());
                                    downloader.addNewFile(file);
                                }
                                else if (file.getStatus() == ClientFile.clientFileStatus.good || file.getStatus() == ClientFile.clientFileStatus.goodreplaced)
                                {
                                    Program.LOGDEBUG("Checker: Datei gut nach CRC-Check:" + file.getFilename());
                                    goodFiles.Add(file);
                                }
                                else
                                {
                                    Program.LOGERROR("Checker: Fehler nach CRC-Check: Meldung=" + file.errorMsg + " File=" + file.getFilename());
                                    errFiles.Add(file);
                                }
                            }
                        } while (file != null);

                        do
                        {
                            // Only files with the downloaded status go on to unpacking. Any other
                            // outcome is final.
                            file = downloader.getReadyFile();
                            if (file != null)
                            {
                                if (file.getStatus() == ClientFile.clientFileStatus.downloaded)
                                {
                                    Program.LOGDEBUG("Checker: Datei heruntergeladen:" + file.getFilename());
                                    uncompress.addNewFile(file);
                                }
                                else
                                {
                                    Program.LOGERROR("Checker: Fehler nach Download: Meldung=" + file.errorMsg + " File=" + file.getFilename());
                                    errFiles.Add(file);
                                }
                            }
                        } while (file != null);

                        do
                        {
                            // Unpacked files go back to the checker, so every fetched file is
                            // verified by CRC before it counts as good.
                            file = uncompress.getReadyFile();
                            if (file != null)
                            {
                                if (file.getStatus() == ClientFile.clientFileStatus.unpacked)
                                {
                                    Program.LOGDEBUG("Checker: Datei entpackt:" + file.getFilename());
                                    checker.addNewFile(file);
                                }
                                else
                                {
                                    Program.LOGERROR("Checker: Fehler nach Entpacken: Meldung=" + file.errorMsg + " File=" + file.getFilename());
                                    errFiles.Add(file);
                                }
                            }
                        } while (file != null);
                        // Back-pressure: downloading pauses while the unpack queue reports more
                        // than 50000000, and resumes once the queue drains below that.
                        downloader.setPaused(uncompress.getQueueSize() > 50000000L);

                        filesMbToLoad = downloader.getBytesLeft();

                        // Starts at 1 rather than 0, so filesMbAll is never zero, even for an
                        // empty list.
                        long mballFiles = 1;

                        long mbcheckedFiles = checker.getCurrentDone();

                        // The checked total is the checker's current counter plus the full size of
                        // every entry that is already good.
                        foreach(ClientFile f in allFiles)
                        {
                            mballFiles += f.getULength();
                            if(f.getStatus()==ClientFile.clientFileStatus.good ||f.getStatus()==ClientFile.clientFileStatus.goodreplaced)
                            {
                                mbcheckedFiles += f.getULength();
                            }
                        }
                        filesMbAll = mballFiles;
                        filesMbChecked = mbcheckedFiles;

                        // Only a Terminate seen here stops the helpers with true. The break leaves
                        // this loop, and the outer loop then ends.
                        if (_command == Command.Terminate)
                        {
                            Program.LOGDEBUG("Checker: Terminate!");
                            checker.terminate(true);
                            downloader.terminate(true);
                            uncompress.terminate(true);
                            break;
                        }
                        // The pass is finished only when all three helpers are idle, which
                        // includes files still cycling between them.
                        if (checker.isReady() && downloader.isReady() && uncompress.isReady())
                        {
                            Program.LOGDEBUG("Checker: Fullcheck beendet! gut=" + goodFiles.Count + " err=" + errFiles.Count + " ges=" + allFiles.Count);
                            checker.terminate(false);
                            downloader.terminate(false);
                            uncompress.terminate(false);
                            if (errFiles.Count == 0)
                            {
                                _command = Command.Pause;
                                _status = Status.Ready;
                                // With _command now Pause, this continue leaves the polling loop
                                // and the worker waits for the next command.
                                continue;
                            }
                            else
                            {
                                _command = Command.Pause;
                                _status = Status.Error;
                                // Uses += so that this message follows any text already in
                                // errorText. The loop still sleeps once and then exits because
                                // _command is Pause.
                                errorText += "Einige Dateien (" + errFiles.Count + ") konnten nicht korregiert werden!";
                            }
                        }
                        // Sets the polling rate for draining the helpers and for the progress
                        // fields read by the UI.
                        Thread.Sleep(100);
                    }
                }
            }
        }

    }
}
