/*
 * Runs the launcher window: a row of buttons above either the start panel or one swappable frame
 * control, refreshed every 200 ms by a timer. On each tick the window compares Program.NextFrame
 * with the frame shown, so writing that field switches frames. It then copies the checker's
 * status, progress counters, client folder and news text into the start panel. Buttons only send
 * commands to Program.checker, and closing the window tells the checker to terminate and saves the
 * configuration.
 */
using System;
using System.Windows.Forms;

namespace Quatalio
{
    /// <summary>
    /// Main window. Shows one frame at a time: 0 the start frame (client state, progress, news),
    /// 1 FrameRegister, 2 FrameUninstall; a timer follows Program.NextFrame and the checker.
    /// </summary>
    public class MainForm : Form
    {
        System.ComponentModel.IContainer components;
        private Button buttonStart;
        private Button buttonAccount;
        private Panel panelStart;
        private Label labelStatus;
        private ProgressBar progressBar;
        private Label labelToLoad;
        private Button buttonAction;
        private Button buttonPath;
        private Label labelPath;
        private TextBox textBoxNews;
        private Timer timer1;
        private UserControl _frameControl;
        /// <summary>
        /// Starts at -1, a value no call uses, until the constructor's showFrame sets it.
        /// </summary>
        private int _frame = -1;

        /// <summary>
        /// ProgressBar.Maximum 1000 set here matches the per-mille value computed in updateStart.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.buttonStart = new System.Windows.Forms.Button();
            this.buttonAccount = new System.Windows.Forms.Button();
            this.panelStart = new System.Windows.Forms.Panel();
            this.labelStatus = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.labelToLoad = new System.Windows.Forms.Label();
            this.buttonAction = new System.Windows.Forms.Button();
            this.buttonPath = new System.Windows.Forms.Button();
            this.labelPath = new System.Windows.Forms.Label();
            this.textBoxNews = new System.Windows.Forms.TextBox();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.panelStart.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonStart
            // 
            this.buttonStart.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonStart.Location = new System.Drawing.Point(10, 10);
            this.buttonStart.Name = "buttonStart";
            this.buttonStart.Size = new System.Drawing.Size(75, 23);
            this.buttonStart.TabIndex = 0;
            this.buttonStart.Text = "Start";
            this.buttonStart.UseVisualStyleBackColor = false;
            this.buttonStart.Click += new System.EventHandler(this.buttonStart_Click);
            // 
            // buttonAccount
            // 
            this.buttonAccount.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonAccount.Location = new System.Drawing.Point(91, 10);
            this.buttonAccount.Name = "buttonAccount";
            this.buttonAccount.Size = new System.Drawing.Size(75, 23);
            this.buttonAccount.TabIndex = 1;
            this.buttonAccount.Text = "Account";
            this.buttonAccount.UseVisualStyleBackColor = false;
            this.buttonAccount.Click += new System.EventHandler(this.buttonAccount_Click);
            // 
            // panelStart
            // 
            this.panelStart.Controls.Add(this.labelStatus);
            this.panelStart.Controls.Add(this.progressBar);
            this.panelStart.Controls.Add(this.labelToLoad);
            this.panelStart.Controls.Add(this.buttonAction);
            this.panelStart.Controls.Add(this.buttonPath);
            this.panelStart.Controls.Add(this.labelPath);
            this.panelStart.Controls.Add(this.textBoxNews);
            this.panelStart.Location = new System.Drawing.Point(0, 40);
            this.panelStart.Name = "panelStart";
            this.panelStart.Size = new System.Drawing.Size(550, 400);
            this.panelStart.TabIndex = 2;
            // 
            // labelStatus
            // 
            this.labelStatus.Location = new System.Drawing.Point(10, 10);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new System.Drawing.Size(420, 40);
            this.labelStatus.TabIndex = 0;
            this.labelStatus.Text = "Status";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(10, 55);
            this.progressBar.Maximum = 1000;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(420, 20);
            this.progressBar.TabIndex = 1;
            this.progressBar.Visible = false;
            // 
            // labelToLoad
            // 
            this.labelToLoad.AutoSize = true;
            this.labelToLoad.Location = new System.Drawing.Point(10, 80);
            this.labelToLoad.Name = "labelToLoad";
            this.labelToLoad.Size = new System.Drawing.Size(100, 13);
            this.labelToLoad.TabIndex = 2;
            this.labelToLoad.Visible = false;
            // 
            // buttonAction
            // 
            this.buttonAction.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonAction.Location = new System.Drawing.Point(442, 10);
            this.buttonAction.Name = "buttonAction";
            this.buttonAction.Size = new System.Drawing.Size(98, 23);
            this.buttonAction.TabIndex = 3;
            this.buttonAction.Text = "Prüfen";
            this.buttonAction.UseVisualStyleBackColor = false;
            this.buttonAction.Click += new System.EventHandler(this.buttonAction_Click);
            // 
            // buttonPath
            // 
            this.buttonPath.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonPath.Location = new System.Drawing.Point(442, 100);
            this.buttonPath.Name = "buttonPath";
            this.buttonPath.Size = new System.Drawing.Size(98, 23);
            this.buttonPath.TabIndex = 4;
            this.buttonPath.Text = "Client-Ordner...";
            this.buttonPath.UseVisualStyleBackColor = false;
            this.buttonPath.Click += new System.EventHandler(this.buttonPath_Click);
            // 
            // labelPath
            // 
            this.labelPath.Location = new System.Drawing.Point(10, 105);
            this.labelPath.Name = "labelPath";
            this.labelPath.Size = new System.Drawing.Size(420, 13);
            this.labelPath.TabIndex = 5;
            // 
            // textBoxNews
            // 
            this.textBoxNews.Location = new System.Drawing.Point(10, 135);
            this.textBoxNews.Multiline = true;
            this.textBoxNews.Name = "textBoxNews";
            this.textBoxNews.ReadOnly = true;
            this.textBoxNews.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxNews.Size = new System.Drawing.Size(530, 255);
            this.textBoxNews.TabIndex = 6;
            this.textBoxNews.Text = "Die News werden geladen...";
            // 
            // timer1
            // 
            this.timer1.Interval = 200;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(550, 440);
            this.Controls.Add(this.buttonStart);
            this.Controls.Add(this.buttonAccount);
            this.Controls.Add(this.panelStart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.Text = "Calririo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.panelStart.ResumeLayout(false);
            this.panelStart.PerformLayout();
            this.ResumeLayout(false);
        }
        /// <summary>
        /// Disposing components also disposes timer1, which was created with that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        public MainForm()
        {
            Program.LOGDEBUG("Starte MainForm.");
            InitializeComponent();
            BackColor = Program.generalBackColor;
            ForeColor = Program.generalTextColor;
            textBoxNews.BackColor = Program.activeBackColor;
            textBoxNews.ForeColor = Program.activeTextColor;
            // Uninstall comes before everything else; with no user name the register frame comes
            // first, otherwise the start panel.
            showFrame(Program.ActionUninstall ? 2 : (Program.UserName == null ? 1 : 0));
            updateStart();
            timer1.Start();
        }

        private void showFrame(int frame)
        {
            Program.LOGDEBUG("MainForm: zeige Frame " + frame);
            _frame = frame;
            // Written back so the next timer tick sees no difference and does not switch again.
            Program.NextFrame = frame;
            if (_frameControl != null)
            {
                // The old frame is removed and disposed before a new one is built, so showFrame
                // leaves at most one frame control in Controls.
                Controls.Remove(_frameControl);
                _frameControl.Dispose();
                _frameControl = null;
            }
            if (frame == 1) _frameControl = new FrameRegister();
            else if (frame == 2) _frameControl = new FrameUninstall();
            // Frame 0 builds no control, and that is what makes panelStart visible again.
            panelStart.Visible = _frameControl == null;
            if (_frameControl != null)
            {
                // Placed at the same spot as panelStart, below the top buttons.
                _frameControl.Location = new System.Drawing.Point(0, 40);
                Controls.Add(_frameControl);
            }
        }

        private void buttonStart_Click(object sender, EventArgs e)
        {
            showFrame(0);
        }

        private void buttonAccount_Click(object sender, EventArgs e)
        {
            showFrame(1);
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // Polling lets any code switch frames just by writing Program.NextFrame.
            if (Program.NextFrame != _frame) showFrame(Program.NextFrame);
            updateStart();
        }

        /// <summary>
        /// Shows the checker's state, the progress of a full check and the news once it has come.
        /// </summary>
        private void updateStart()
        {
            ClientChecker.Status status = Program.checker.getStatus();
            switch (status)
            {
                case ClientChecker.Status.Pause: labelStatus.Text = "Warte auf die Prüfung des Clients."; break;
                case ClientChecker.Status.PreCheck: labelStatus.Text = "Die Client-Version wird geprüft..."; break;
                case ClientChecker.Status.FastCheck: labelStatus.Text = "Die Dateien werden schnell geprüft..."; break;
                case ClientChecker.Status.FullCheck: labelStatus.Text = "Die Dateien werden geprüft und geladen..."; break;
                case ClientChecker.Status.RequestUpdate: labelStatus.Text = "Ein Update ist verfügbar."; break;
                case ClientChecker.Status.RequestDownload: labelStatus.Text = "Der Client ist nicht installiert."; break;
                case ClientChecker.Status.RequestFix: labelStatus.Text = "Einige Dateien sind fehlerhaft."; break;
                case ClientChecker.Status.Error: labelStatus.Text = "Fehler: " + Program.checker.errorText; break;
                case ClientChecker.Status.Ready: labelStatus.Text = "Der Client ist aktuell."; break;
            }
            switch (status)
            {
                case ClientChecker.Status.RequestUpdate: buttonAction.Text = "Aktualisieren"; break;
                case ClientChecker.Status.RequestDownload: buttonAction.Text = "Herunterladen"; break;
                case ClientChecker.Status.RequestFix: buttonAction.Text = "Reparieren"; break;
                default: buttonAction.Text = "Prüfen"; break;
            }
            bool working = status == ClientChecker.Status.FullCheck;
            progressBar.Visible = working;
            labelToLoad.Visible = working;
            if (working)
            {
                // Per-mille of checked against all: Max(1, ...) avoids dividing by zero and Min
                // caps the value, e.g. 300 of 1200 gives 250.
                progressBar.Value = (int)Math.Min(1000, Program.checker.filesMbChecked * 1000 / Math.Max(1, Program.checker.filesMbAll));
                // Integer division truncates, so 5000000 shows as 4 MB.
                labelToLoad.Text = "Noch zu laden: " + (Program.checker.filesMbToLoad / 1048576) + " MB";
            }
            labelPath.Text = "Client-Ordner: " + Program.L2Path;
            String news = Program.newsloader.getNews();
            // Compared first, so the box is not rewritten on every tick once the news is shown.
            if (news != null && textBoxNews.Text != news) textBoxNews.Text = news;
        }

        private void buttonAction_Click(object sender, EventArgs e)
        {
            // Only an offered update sends Update; every other state, including download and fix
            // requests, starts a full check.
            if (Program.checker.getStatus() == ClientChecker.Status.RequestUpdate)
                Program.checker.setCommand(ClientChecker.Command.Update);
            else
                Program.checker.setCommand(ClientChecker.Command.FullCheck);
        }

        /// <summary>
        /// Nothing else sets the client folder that the checker needs.
        /// </summary>
        private void buttonPath_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = "Wählen Sie den Ordner des Clients.";
            // The dialog opens at the current folder when one is set.
            if (Program.L2Path != null) dialog.SelectedPath = Program.L2Path;
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                Program.L2Path = dialog.SelectedPath;
                Program.ConfigChanged = true;
                // A new folder gets a fast check at once, and ConfigChanged marks it for saving.
                Program.checker.setCommand(ClientChecker.Command.FastCheck);
            }
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // the checker's thread would keep the process alive
            Program.checker.setCommand(ClientChecker.Command.Terminate);
            // The configuration is saved on close, after the checker is told to stop.
            Program.SaveConfig();
        }
    }
}
