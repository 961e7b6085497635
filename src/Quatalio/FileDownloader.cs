/*
 * Fetches each queued file from the web root into memory on FileBase's worker thread and marks it
 * downloaded. It keeps a count of the bytes still to come, for progress display.
 */
using System;
using System.IO;
using System.Net;

namespace Quatalio
{
    /// <summary>
    /// Loads _root + filename (with ".lzma" when packed) into the file's data.
    /// </summary>
    class FileDownloader : FileBase
    {
        private long _currentLeft;

        public FileDownloader(String webUrl) : base(webUrl) { }

        protected override void run()
        {
            // Set first, so any exception below leaves the file as error, with only errorMsg
            // added.
            _file.setStatus(ClientFile.clientFileStatus.error);
            _currentLeft = _file.getPLength();
            try
            {
                String url = _root + _file.getFilename() + (_file.isPacked() ? ".lzma" : "");
                MemoryStream data = new MemoryStream();
                using (Stream stream = new WebClient().OpenRead(url))
                {
                    byte[] buffer = new byte[65536];
                    int read;
                    while (!_terminate && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        data.Write(buffer, 0, read);
                        // Clamped at zero if the body is longer than the expected size; e.g.
                        // Packed 100000 after one 65536-byte read leaves 34464.
                        _currentLeft = Math.Max(0, _file.getPLength() - data.Length);
                    }
                }
                _file.data = data;
                _file.setStatus(ClientFile.clientFileStatus.downloaded);
            }
            catch (Exception e)
            {
                _file.errorMsg = e.Message;
            }
            _currentLeft = 0;
        }

        public void setPaused(bool paused)
        {
            // The worker checks this only before taking a new file, so a download already running
            // still finishes.
            _paused = paused;
        }

        public long getBytesLeft()
        {
            long left = _currentLeft;
            lock (_inList)
            {
                foreach (ClientFile file in _inList)
                {
                    // Queued files count in full, added to what is left of the file being worked
                    // on.
                    left += file.getPLength();
                }
            }
            return left;
        }
    }
}
