/*
 * Removes the application's uninstall registry entry, its start-menu shortcuts, its settings files
 * and the user folder, then reports the result. Deleting the running executable, or its whole
 * folder, is handed to a hidden command shell that runs after a delay while the application exits.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Quatalio
{
    public class FrameUninstall : UserControl
    {
        System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private Button button1;

        public FrameUninstall()
        {
            Program.LOGDEBUG("Starte Uninstall-Frame");
            InitializeComponent();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            string cmdfile = null;
            Program.LOGDEBUG("Uninstall: Starte deinstallation");
            // The registry key is opened writable so that the subkey can be deleted. If the
            // Uninstall key or the subkey is missing, this step is skipped.
            using (Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true))
            {
                if (rk != null)
                {
                    rk.DeleteSubKeyTree(Program.ImoGUID, false);
                }
            }

            // File.Delete does not throw for a missing file. Directory.Delete throws for a
            // non-empty folder, so the catch leaves that folder in place.
            string startmenu = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", "Calririo Lineage 2");
            File.Delete(Path.Combine(startmenu, "Valvotor (Beta-Client).lnk"));
            File.Delete(Path.Combine(startmenu, "Valvotor.lnk"));
            try { Directory.Delete(startmenu); }
            catch { };

            File.Delete(Path.Combine(Program.appPath, Program.Settings));
            File.Delete(Path.Combine(Program.userPath, Program.Settings));
            File.Delete(Path.Combine(Program.userPath, "testsettings.xml"));
            // Succeeds only when nothing else is left in the user folder; otherwise the folder
            // stays.
            try { Directory.Delete(Program.userPath); }
            catch { };
            // Clean if the user folder is gone or L2Path does not exist.
            bool IsClean = !Directory.Exists(Program.userPath) || !Directory.Exists(Program.L2Path);
            // The whole application folder is removed only when it has no subfolders and exactly
            // one file. Otherwise only the executable is deleted and the result counts as not
            // clean.
            if (Directory.GetDirectories(Program.appPath).Length == 0 && Directory.GetFiles(Program.appPath).Length == 1)
            {
                cmdfile = "rmdir /S /Q \"" + Program.appPath + "\"";
            }
            else
            {
                cmdfile = "del /S /Q \"" + Path.Combine(Program.appPath, Path.GetFileName(Application.ExecutablePath)) + "\"";
                IsClean = false;
            }
            if (IsClean)
            {
                MessageBox.Show("Der Calririo Lineage II Client wurde vollständig deinstalliert.");
            }
            else
            {
                MessageBox.Show("Der Calririo Lineage II Client wurde deinstalliert, einige Dateien konnten jedoch nicht entfernt werden.");
            }

            ProcessStartInfo info = new ProcessStartInfo();
            // The ping runs first to delay the delete, so the process can exit and release its
            // executable beforehand.
            info.Arguments = "/C ping localhost & " + cmdfile;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.FileName = "cmd.exe";
            Process.Start(info);
            Application.Exit();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(321, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Wollen Sie wirklich den Calririo Lineage II Clienten deinstallieren ?";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 56);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(246, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Es werden auch alle Bilder (Screenshots) gelöscht.";
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.button1.Location = new System.Drawing.Point(379, 361);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(101, 23);
            this.button1.TabIndex = 2;
            this.button1.Text = "Deinstallieren";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // FrameUninstall
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "FrameUninstall";
            this.Size = new System.Drawing.Size(500, 400);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
