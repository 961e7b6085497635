using System;
using System.Collections.Generic;
using System.Threading;

namespace Quatalio
{
    /// <summary>
    /// Worker with its own background thread: it takes the queued files one at a time into _file,
    /// calls run() and keeps the finished ones until getReadyFile() fetches them.
    /// </summary>
    abstract class FileBase
    {
        protected String _root;
        protected ClientFile _file;
        protected List<ClientFile> _inList = new List<ClientFile>();
        protected volatile bool _paused;
        protected volatile bool _terminate;
        private List<ClientFile> _outList = new List<ClientFile>();
        private Thread _thread;

        public FileBase(String root)
        {
            _root = root;
            _thread = new Thread(new ThreadStart(work));
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Works on _file and leaves the result in its status.
        /// </summary>
        protected abstract void run();

        private void work()
        {
            while (!_terminate)
            {
                lock (_inList)
                {
                    if (_inList.Count > 0 && !_paused)
                    {
                        _file = _inList[0];
                        _inList.RemoveAt(0);
                    }
                }
                if (_file == null)
                {
                    Thread.Sleep(10);
                    continue;
                }
                run();
                lock (_inList)
                {
                    if (!_terminate) _outList.Add(_file);
                    _file = null;
                }
            }
        }

        public void addNewFile(ClientFile file)
        {
            lock (_inList)
            {
                _inList.Add(file);
            }
        }

        public ClientFile getReadyFile()
        {
            lock (_inList)
            {
                if (_outList.Count == 0) return null;
                ClientFile file = _outList[0];
                _outList.RemoveAt(0);
                return file;
            }
        }

        public bool isReady()
        {
            lock (_inList)
            {
                return _inList.Count == 0 && _file == null && _outList.Count == 0;
            }
        }

        /// <summary>
        /// now: drops the queue and stops the file in work; else the idle thread just ends.
        /// </summary>
        public void terminate(bool now)
        {
            lock (_inList)
            {
                if (now) _inList.Clear();
                _terminate = true;
            }
        }
    }
}
