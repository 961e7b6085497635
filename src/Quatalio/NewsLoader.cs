using System;
using System.Net;
using System.Text;
using System.Threading;

namespace Quatalio
{
    /// <summary>
    /// Loads the news once in the background; getNews() is null until the text or the error text
    /// has come.
    /// </summary>
    class NewsLoader
    {
        private volatile String _news;

        public void Start()
        {
            Thread thread = new Thread(new ThreadStart(run));
            thread.IsBackground = true;
            thread.Start();
        }

        private void run()
        {
            try
            {
                WebClient web = new WebClient();
                web.Encoding = Encoding.UTF8;
                _news = web.DownloadString(Program.HTTPS + Program.ImoURL + "/" + Program.ConnectURL + "/news.txt");
            }
            catch (Exception e)
            {
                Program.LOGERROR("News: Fehler beim Laden der News! (" + e.Message + ")");
                _news = "Die News konnten nicht geladen werden.";
            }
        }

        public String getNews()
        {
            return _news;
        }
    }
}
