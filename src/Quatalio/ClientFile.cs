/*
 * Holds the metadata of one downloadable client file, read once from its XML element. It also
 * carries the changing state that the workers pass along: a status, an error message and the
 * downloaded bytes. Each check, download or unpack step records its outcome through setStatus,
 * errorMsg or data.
 */
using System;
using System.IO;
using System.Xml;

namespace Quatalio
{
    /// <summary>
    /// One File element of files.xml: Name (path under the client folder, "/"-separated), Size,
    /// Hash (SHA-256, hex), Version, and optionally Packed (size of the .lzma download), Action and
    /// Target.
    /// </summary>
    class ClientFile
    {
        /// <summary>
        /// A new ClientFile starts as bad, the first member, because the constructor never sets a
        /// status.
        /// </summary>
        public enum clientFileStatus { bad, fastgood, good, goodreplaced, downloaded, unpacked, error };
        private String _filename;
        private long _ulength;
        private long _plength;
        private bool _packed;
        private int _version;
        private String _action;
        private String _target;
        private String _hash;
        private clientFileStatus _status;

        public String errorMsg;
        /// <summary>
        /// FileDownloader sets this to the whole downloaded body, held in memory.
        /// </summary>
        public Stream data;

        public ClientFile(XmlNode node)
        {
            // Name, Size, Hash and Version are required: a missing one makes the indexer return
            // null and the constructor throws, and a non-numeric Size or Version throws from
            // Parse.
            _filename = node.Attributes["Name"].Value;
            _ulength = long.Parse(node.Attributes["Size"].Value);
            _hash = node.Attributes["Hash"].Value;
            _version = int.Parse(node.Attributes["Version"].Value);
            _packed = node.Attributes["Packed"] != null;
            // Without Packed, the packed length equals the plain size, so download byte counts can
            // use getPLength either way; e.g. Size 5000 alone gives 5000 for both.
            _plength = _packed ? long.Parse(node.Attributes["Packed"].Value) : _ulength;
            if (node.Attributes["Action"] != null) _action = node.Attributes["Action"].Value;
            if (node.Attributes["Target"] != null) _target = node.Attributes["Target"].Value;
        }

        public String getFilename()
        {
            return _filename;
        }
        public long getULength()
        {
            return _ulength;
        }
        public long getPLength()
        {
            return _plength;
        }
        public bool isPacked()
        {
            return _packed;
        }
        public int getVersion()
        {
            return _version;
        }
        public String getAction()
        {
            return _action;
        }
        public String getTarget()
        {
            return _target;
        }
        public String getHash()
        {
            return _hash;
        }
        public clientFileStatus getStatus()
        {
            return _status;
        }
        public void setStatus(clientFileStatus status)
        {
            _status = status;
        }
    }
}
