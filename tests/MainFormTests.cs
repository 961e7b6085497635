/*
 * Checks which frame MainForm opens with and what the news box shows. Shows looks for a top-level
 * control of a given type. News starts a new NewsLoader, opens a form and pumps until the loading
 * text changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quatalio;
using Xunit;

namespace Quatalio.Tests
{
    [Collection("Program")]
    public class MainFormTests
    {
        private readonly ServerFixture _fx;
        public MainFormTests(ServerFixture fx) { _fx = fx; }

        private static bool Shows<T>(MainForm form)
        {
            return form.Controls.OfType<T>().Any();
        }

        [Fact]
        public void OpensOnTheRightFrameAndFollowsNextFrame()
        {
            Program.ActionUninstall = false;
            Program.UserName = null;
            using (MainForm form = new MainForm())
            {
                form.Show();
                Assert.True(Shows<FrameRegister>(form));
                // Setting NextFrame to 0 makes the open form leave the register frame for
                // panelStart.
                Program.NextFrame = 0;
                ServerFixture.Pump(() => !Shows<FrameRegister>(form));
                Assert.True(form.Controls.Find("panelStart", false)[0].Visible);
                ((Button)form.Controls.Find("buttonAccount", false)[0]).PerformClick();
                Assert.True(Shows<FrameRegister>(form));
            }
            // A stored user name skips the register frame, and ActionUninstall selects the
            // uninstall frame even with a user set.
            Program.UserName = "spieler";
            using (MainForm form = new MainForm())
            {
                Assert.False(Shows<FrameRegister>(form));
            }
            Program.ActionUninstall = true;
            using (MainForm form = new MainForm())
            {
                Assert.True(Shows<FrameUninstall>(form));
            }
            Program.ActionUninstall = false;
        }

        private static String News()
        {
            Program.newsloader = new NewsLoader();
            Program.newsloader.Start();
            using (MainForm form = new MainForm())
            {
                form.Show();
                Control news = form.Controls.Find("textBoxNews", true)[0];
                ServerFixture.Pump(() => news.Text != "Die News werden geladen...");
                return news.Text;
            }
        }

        [Fact]
        public void ShowsTheNewsOrTheErrorText()
        {
            Directory.CreateDirectory(Path.Combine(_fx.Root, "calririo.example", "imocon4"));
            File.WriteAllText(Path.Combine(_fx.Root, "calririo.example", "imocon4", "news.txt"), "Neue Welt geöffnet!");
            Assert.Equal("Neue Welt geöffnet!", News());

            // A port with no listener makes the load fail. The box then shows the error text, and
            // the failure is written to log.txt in userPath.
            Program.HTTPS = "http://127.0.0.1:" + ServerFixture.FreePort() + "/";
            try
            {
                Assert.Equal("Die News konnten nicht geladen werden.", News());
            }
            finally { Program.HTTPS = _fx.Url; }
            Assert.Contains("News: Fehler beim Laden der News!", File.ReadAllText(Path.Combine(Program.userPath, "log.txt")));
        }
    }
}
