/*
 * Hashes the local copy of each queued file on FileBase's worker thread and compares it with the
 * expected SHA-256, setting the status to good, goodreplaced, bad or error. The status the file
 * arrives with decides whether a mismatch means it must be downloaded (bad) or ends in error.
 * getCurrentDone reports the bytes hashed so far in the file being worked on.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Quatalio
{
    /// <summary>
    /// Compares the SHA-256 of each file under _root with the list. A file that was just unpacked
    /// and still does not match is an error, so a bad file on the server is not loaded again.
    /// </summary>
    class FileChecker : FileBase
    {
        private long _currentDone;

        public FileChecker(String root) : base(root) { }

        protected override void run()
        {
            // Read before any setStatus, because the result overwrites it.
            bool replaced = _file.getStatus() == ClientFile.clientFileStatus.unpacked;
            _currentDone = 0;
            try
            {
                // No separator is inserted, so _root must end with one unless the name starts with
                // "/".
                String filename = (_root + _file.getFilename()).Replace('/', Path.DirectorySeparatorChar);
                using (FileStream stream = File.OpenRead(filename))
                using (SHA256 sha = SHA256.Create())
                {
                    byte[] buffer = new byte[65536];
                    int read;
                    // Feeding 64 KiB blocks lets progress be read between them and lets a
                    // terminate end the read loop.
                    while (!_terminate && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        sha.TransformBlock(buffer, 0, read, null, 0);
                        _currentDone += read;
                    }
                    sha.TransformFinalBlock(buffer, 0, 0);
                    // BitConverter gives dash-separated uppercase pairs, and the list's hash is
                    // matched ignoring case.
                    String hash = BitConverter.ToString(sha.Hash).Replace("-", "");
                    if (String.Equals(hash, _file.getHash(), StringComparison.OrdinalIgnoreCase))
                    {
                        _file.setStatus(replaced ? ClientFile.clientFileStatus.goodreplaced : ClientFile.clientFileStatus.good);
                    }
                    else if (replaced)
                    {
                        _file.errorMsg = "Die Prüfsumme stimmt auch nach dem Ersetzen nicht!";
                        _file.setStatus(ClientFile.clientFileStatus.error);
                    }
                    else
                    {
                        _file.setStatus(ClientFile.clientFileStatus.bad);
                    }
                }
            }
            catch (Exception e)
            {
                // A missing or unreadable file ends up here, so it becomes error, not bad.
                _file.errorMsg = e.Message;
                _file.setStatus(ClientFile.clientFileStatus.error);
            }
            // Reset so that progress no longer counts this file once it has moved to the done
            // list.
            _currentDone = 0;
        }

        public long getCurrentDone()
        {
            return _currentDone;
        }
    }
}
