/*
 * Runs the uninstall screen end to end. Uninstall lays out app, user and client folders with
 * settings files and may register an uninstall key under the current user. It then opens MainForm
 * and clicks button1. A timer polls every 200 ms for the message box, reads its private
 * msgbox_text and closes the box so the click can return. The test puts the stubs folder first on
 * PATH for the last step and restores PATH, Program's paths and the checker afterwards.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Quatalio;
using Xunit;

namespace Quatalio.Tests
{
    /// <summary>
    /// The uninstall screen as MainForm shows it, with stubs/cmd.exe on PATH for the last step.
    /// </summary>
    [Collection("Program")]
    public class FrameUninstallTests
    {
        /// <summary>
        /// Each run must remove this key; the assertion checks it is gone whether or not it was
        /// created.
        /// </summary>
        private const String UninstallKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + Program.ImoGUID;
        private readonly ServerFixture _fx;
        public FrameUninstallTests(ServerFixture fx) { _fx = fx; }

        /// <summary>Lays out an installation, clicks "Deinstallieren" and returns the message shown.</summary>
        private String Uninstall(String name, String besideProgram, bool registered)
        {
            Program.appPath = Directory.CreateDirectory(Path.Combine(_fx.Temp, name, "app")).FullName;
            Program.userPath = Directory.CreateDirectory(Path.Combine(_fx.Temp, name, "user")).FullName;
            Program.L2Path = Directory.CreateDirectory(Path.Combine(_fx.Temp, name, "client")).FullName;
            File.WriteAllText(Path.Combine(Program.appPath, Program.Settings), "<global />");
            // An empty file named like the running executable goes into the app folder, and its
            // removal is awaited after the second case.
            File.WriteAllText(Path.Combine(Program.appPath, Path.GetFileName(Application.ExecutablePath)), "");
            // An extra folder left in the app folder, such as Screenshots, is kept and leads to
            // the partial message.
            if (besideProgram != null) Directory.CreateDirectory(Path.Combine(Program.appPath, besideProgram));
            File.WriteAllText(Path.Combine(Program.userPath, Program.Settings), "<global />");
            File.WriteAllText(Path.Combine(Program.userPath, "testsettings.xml"), "<global />");
            if (registered)
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(UninstallKey)) key.SetValue("DisplayName", "Calririo");

            String message = null;
            // A WinForms timer ticks on the UI thread, so it can find and close the box while the
            // click waits.
            Timer closer = new Timer();
            closer.Interval = 200;
            closer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms)
                    if (form.GetType().Name == "MessageBoxForm")
                    {
                        message = (String)ServerFixture.Field(form, "msgbox_text");
                        form.Close();
                        return;
                    }
            };
            closer.Start();
            using (MainForm form = new MainForm())
            {
                form.Show();
                ((Button)form.Controls.Find("button1", true)[0]).PerformClick();
            }
            closer.Stop();
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallKey));
            Assert.False(File.Exists(Path.Combine(Program.appPath, Program.Settings)));
            Assert.False(Directory.Exists(Program.userPath));
            return message;
        }

        [Fact]
        public void RemovesTheTracesAndHandsTheProgramToCmd()
        {
            String appPath = Program.appPath, userPath = Program.userPath, path = Environment.GetEnvironmentVariable("PATH");
            int logLevel = Program.logLevel;
            // With stubs first on PATH, the program's call to cmd finds stubs/cmd.exe.
            Environment.SetEnvironmentVariable("PATH", _fx.Stubs + Path.PathSeparator + path);
            Program.logLevel = 1;
            Program.ConfigChanged = false;
            Program.ActionUninstall = true;
            try
            {
                Assert.Equal("Der Calririo Lineage II Client wurde vollständig deinstalliert.", Uninstall("only", null, true));
                // The app folder disappears only after the form has closed, so the test pumps
                // until it is gone.
                ServerFixture.Pump(() => !Directory.Exists(Program.appPath));

                Assert.Equal("Der Calririo Lineage II Client wurde deinstalliert, einige Dateien konnten jedoch nicht entfernt werden.", Uninstall("more", "Screenshots", false));
                ServerFixture.Pump(() => !File.Exists(Path.Combine(Program.appPath, Path.GetFileName(Application.ExecutablePath))));
                // The extra folder survives the second uninstall.
                Assert.True(Directory.Exists(Path.Combine(Program.appPath, "Screenshots")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
                Program.appPath = appPath;
                Program.userPath = userPath;
                Program.logLevel = logLevel;
                Program.ActionUninstall = false;
                // closing the window ended the checker's thread
                Program.checker = new ClientChecker();
            }
        }
    }
}
