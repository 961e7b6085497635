/*
 * Lets the user either verify an existing account or create a new one against a remote web
 * endpoint. On success it stores the name, password and save flag in Program's shared settings,
 * saves them and sets Program.NextFrame to 0. Every edit reruns a local check that returns a
 * level: 0 means valid, 1 is a warning that still allows submitting, and 2 is a blocking error.
 * The check's message goes into a status label that stays hidden until that group's five-second
 * timer ticks with no further edit. Submitting posts the form fields asynchronously and disables
 * the button until the completion handler runs.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Collections.Specialized;
using System.Net.Sockets;

namespace Quatalio
{
    public class FrameRegister : UserControl
    {
        System.ComponentModel.IContainer components;
        private Label label1;
        private Button buttonUseOld;
        private GroupBox groupBox1;
        private Button buttonCreate;
        private CheckBox checkBoxNewPassSave;
        private TextBox textBoxNewMail;
        private Label label4;
        private TextBox textBoxNewPass1;
        private Label label3;
        private TextBox textBoxNewName;
        private Label label2;
        private GroupBox groupBox2;
        private CheckBox checkBoxOldPassSave;
        private TextBox textBoxOldPass;
        private Label label5;
        private TextBox textBoxOldName;
        private Label label6;
        private Label labelNewStatus;
        /// <summary>
        /// Delays showing labelNewStatus until 5000 ms pass without an edit in the new-account
        /// fields.
        /// </summary>
        private Timer timer1;
        private TextBox textBoxNewPass2;
        private Label label7;
        private Label labelOldStatus;
        /// <summary>
        /// Same delay as timer1, for labelOldStatus and the existing-account fields.
        /// </summary>
        private Timer timer2;
        private Timer timer3;
        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonUseOld = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.textBoxNewPass2 = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.labelNewStatus = new System.Windows.Forms.Label();
            this.buttonCreate = new System.Windows.Forms.Button();
            this.checkBoxNewPassSave = new System.Windows.Forms.CheckBox();
            this.textBoxNewMail = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxNewPass1 = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxNewName = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.labelOldStatus = new System.Windows.Forms.Label();
            this.checkBoxOldPassSave = new System.Windows.Forms.CheckBox();
            this.textBoxOldPass = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.textBoxOldName = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(10, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Account Einstellungen";
            // 
            // buttonUseOld
            // 
            this.buttonUseOld.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonUseOld.Enabled = false;
            this.buttonUseOld.Location = new System.Drawing.Point(442, 32);
            this.buttonUseOld.Name = "buttonUseOld";
            this.buttonUseOld.Size = new System.Drawing.Size(75, 23);
            this.buttonUseOld.TabIndex = 1;
            this.buttonUseOld.Text = "Prüfen";
            this.buttonUseOld.UseVisualStyleBackColor = false;
            this.buttonUseOld.Click += new System.EventHandler(this.buttonUseOld_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.textBoxNewPass2);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.labelNewStatus);
            this.groupBox1.Controls.Add(this.buttonCreate);
            this.groupBox1.Controls.Add(this.checkBoxNewPassSave);
            this.groupBox1.Controls.Add(this.textBoxNewMail);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.textBoxNewPass1);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.textBoxNewName);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(10, 175);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(530, 180);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Neuen Account erstellen";
            // 
            // textBoxNewPass2
            // 
            this.textBoxNewPass2.Location = new System.Drawing.Point(354, 32);
            this.textBoxNewPass2.Name = "textBoxNewPass2";
            this.textBoxNewPass2.PasswordChar = '*';
            this.textBoxNewPass2.Size = new System.Drawing.Size(162, 20);
            this.textBoxNewPass2.TabIndex = 10;
            this.textBoxNewPass2.TextChanged += new System.EventHandler(this.textBoxCreateUserName_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(354, 16);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(110, 13);
            this.label7.TabIndex = 9;
            this.label7.Text = "Passwort wiederholen";
            // 
            // labelNewStatus
            // 
            this.labelNewStatus.AutoSize = true;
            this.labelNewStatus.ForeColor = System.Drawing.Color.Red;
            this.labelNewStatus.Location = new System.Drawing.Point(6, 143);
            this.labelNewStatus.Name = "labelNewStatus";
            this.labelNewStatus.Size = new System.Drawing.Size(29, 13);
            this.labelNewStatus.TabIndex = 8;
            this.labelNewStatus.Text = "Error";
            this.labelNewStatus.Visible = false;
            // 
            // buttonCreate
            // 
            this.buttonCreate.BackColor = System.Drawing.Color.DeepSkyBlue;
            this.buttonCreate.Enabled = false;
            this.buttonCreate.Location = new System.Drawing.Point(442, 143);
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new System.Drawing.Size(75, 23);
            this.buttonCreate.TabIndex = 7;
            this.buttonCreate.Text = "Erstellen";
            this.buttonCreate.UseVisualStyleBackColor = false;
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            // 
            // checkBoxNewPassSave
            // 
            this.checkBoxNewPassSave.AutoSize = true;
            this.checkBoxNewPassSave.Location = new System.Drawing.Point(179, 58);
            this.checkBoxNewPassSave.Name = "checkBoxNewPassSave";
            this.checkBoxNewPassSave.Size = new System.Drawing.Size(118, 17);
            this.checkBoxNewPassSave.TabIndex = 6;
            this.checkBoxNewPassSave.Text = "Passwort speichern";
            this.checkBoxNewPassSave.UseVisualStyleBackColor = true;
            // 
            // textBoxNewMail
            // 
            this.textBoxNewMail.Location = new System.Drawing.Point(6, 100);
            this.textBoxNewMail.Name = "textBoxNewMail";
            this.textBoxNewMail.Size = new System.Drawing.Size(511, 20);
            this.textBoxNewMail.TabIndex = 5;
            this.textBoxNewMail.TextChanged += new System.EventHandler(this.textBoxCreateUserName_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 84);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(147, 13);
            this.label4.TabIndex = 4;
            this.label4.Text = "E-Mail-Addresse (nicht Pflicht)";
            // 
            // textBoxNewPass1
            // 
            this.textBoxNewPass1.Location = new System.Drawing.Point(179, 32);
            this.textBoxNewPass1.Name = "textBoxNewPass1";
            this.textBoxNewPass1.PasswordChar = '*';
            this.textBoxNewPass1.Size = new System.Drawing.Size(162, 20);
            this.textBoxNewPass1.TabIndex = 3;
            this.textBoxNewPass1.TextChanged += new System.EventHandler(this.textBoxCreateUserName_TextChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(179, 16);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(50, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Passwort";
            // 
            // textBoxNewName
            // 
            this.textBoxNewName.Location = new System.Drawing.Point(6, 32);
            this.textBoxNewName.Name = "textBoxNewName";
            this.textBoxNewName.Size = new System.Drawing.Size(162, 20);
            this.textBoxNewName.TabIndex = 1;
            this.textBoxNewName.TextChanged += new System.EventHandler(this.textBoxCreateUserName_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 13);
            this.label2.TabIndex = 0;
            this.label2.Text = "Accountname";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.labelOldStatus);
            this.groupBox2.Controls.Add(this.checkBoxOldPassSave);
            this.groupBox2.Controls.Add(this.textBoxOldPass);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.textBoxOldName);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.buttonUseOld);
            this.groupBox2.Location = new System.Drawing.Point(10, 41);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(530, 121);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Vorhandenen Account benutzen";
            // 
            // labelOldStatus
            // 
            this.labelOldStatus.AutoSize = true;
            this.labelOldStatus.ForeColor = System.Drawing.Color.Red;
            this.labelOldStatus.Location = new System.Drawing.Point(6, 90);
            this.labelOldStatus.Name = "labelOldStatus";
            this.labelOldStatus.Size = new System.Drawing.Size(29, 13);
            this.labelOldStatus.TabIndex = 12;
            this.labelOldStatus.Text = "Error";
            this.labelOldStatus.Visible = false;
            // 
            // checkBoxOldPassSave
            // 
            this.checkBoxOldPassSave.AutoSize = true;
            this.checkBoxOldPassSave.Location = new System.Drawing.Point(179, 61);
            this.checkBoxOldPassSave.Name = "checkBoxOldPassSave";
            this.checkBoxOldPassSave.Size = new System.Drawing.Size(118, 17);
            this.checkBoxOldPassSave.TabIndex = 11;
            this.checkBoxOldPassSave.Text = "Passwort speichern";
            this.checkBoxOldPassSave.UseVisualStyleBackColor = true;
            // 
            // textBoxOldPass
            // 
            this.textBoxOldPass.Location = new System.Drawing.Point(179, 35);
            this.textBoxOldPass.Name = "textBoxOldPass";
            this.textBoxOldPass.PasswordChar = '*';
            this.textBoxOldPass.Size = new System.Drawing.Size(162, 20);
            this.textBoxOldPass.TabIndex = 10;
            this.textBoxOldPass.TextChanged += new System.EventHandler(this.textBoxOldName_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(179, 19);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(50, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Passwort";
            // 
            // textBoxOldName
            // 
            this.textBoxOldName.Location = new System.Drawing.Point(6, 35);
            this.textBoxOldName.Name = "textBoxOldName";
            this.textBoxOldName.Size = new System.Drawing.Size(162, 20);
            this.textBoxOldName.TabIndex = 8;
            this.textBoxOldName.TextChanged += new System.EventHandler(this.textBoxOldName_TextChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 19);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(73, 13);
            this.label6.TabIndex = 7;
            this.label6.Text = "Accountname";
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Interval = 5000;
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // FrameRegister
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox2);
            this.Name = "FrameRegister";
            this.Size = new System.Drawing.Size(550, 400);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// When a user name is already stored, the existing-account fields are prefilled and the
        /// new-account group gets the passive colors. The existing-account group always gets the
        /// active colors.
        /// </summary>
        public FrameRegister()
        {
            Program.LOGDEBUG("Starte Frame Register.");
            InitializeComponent();
            BackColor = Program.generalBackColor;
            ForeColor = Program.generalTextColor;

            if (Program.UserName != null)
            {
                textBoxOldName.Text = Program.UserName;
                textBoxOldPass.Text = Program.PassWord;
                checkBoxOldPassSave.Checked = Program.SavePassword;
                groupBox1.BackColor = Program.passiveBackColor;
                groupBox1.ForeColor = Program.passiveTextColor;
            }
            groupBox2.BackColor = Program.activeBackColor;
            groupBox2.ForeColor = Program.activeTextColor;
        }

        private void buttonCreate_Click(object sender, EventArgs e)
        {
            // The password is logged as asterisks of the same length, so the log shows only its
            // length.
            Program.LOGDEBUG("Register: starte Account erzeugen. login=" + textBoxNewName.Text + " pass=" + new string('*', textBoxNewPass1.Text.Length) + " email=" + textBoxNewMail.Text);
            NameValueCollection postData = new NameValueCollection();
            postData["login"] = textBoxNewName.Text;
            postData["pass"] = textBoxNewPass1.Text;
            postData["email"] = textBoxNewMail.Text;
            labelNewStatus.Text = "Der Account \"" + textBoxNewName.Text + "\" wird erstellt...";
            labelNewStatus.Visible = true;
            labelNewStatus.ForeColor = System.Drawing.Color.Black;
            // Stays disabled until new_UploadValuesCompleted runs, so a second request cannot
            // start while one is pending.
            buttonCreate.Enabled = false;
            WebClient httpClient = new WebClient();
            httpClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(new_UploadValuesCompleted);
            // WebClient raises UploadValuesCompleted through the synchronization context captured
            // when the call starts, so a call from the UI thread lets the handler update controls
            // directly.
            httpClient.UploadValuesAsync(new Uri(Program.HTTPS + "calririo.com/imocon4/register.php"), postData);
        }

        private void new_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            string response;
            // On a transport or HTTP failure, the exception message takes the place of the body,
            // so it is both tested and shown like a server reply.
            if (e.Error != null)
            {
                response = e.Error.Message;
                Program.LOGDEBUG("Register: response bei Account erzeugen: Error (" + response + ")");
            }
            else
            {
                response = Encoding.ASCII.GetString(e.Result);
                Program.LOGDEBUG("Register: response bei Account erzeugen: " + response);
            }
            // Success is any response containing the substring "ok". Anything else is shown in red
            // after "Fehler: ".
            if (response.Contains("ok"))
            {
                // Computed before the stored values are overwritten: true if any of the three
                // values differs from what was stored.
                Program.ConfigChanged = Program.UserName != textBoxNewName.Text || Program.PassWord != textBoxNewPass1.Text || Program.SavePassword != checkBoxNewPassSave.Checked;
                Program.UserName = textBoxNewName.Text;
                Program.PassWord = textBoxNewPass1.Text;
                Program.SavePassword = checkBoxNewPassSave.Checked;
                Program.SaveConfig();
                Program.NextFrame = 0;
            }
            else
            {
                labelNewStatus.Text = "Fehler: " + response;
                labelNewStatus.Visible = true;
                labelNewStatus.ForeColor = System.Drawing.Color.Red;
            }
            // Re-enabled in both branches, so the user can retry after an error.
            buttonCreate.Enabled = true;
        }

        /// <summary>
        /// Shared by the name, both password fields and the e-mail field. Stopping the timer first
        /// restarts the 5-second delay on every keystroke. Example: the name "abc" gives level 2, a
        /// disabled button and a red message 5 s after the last key. The name "abcd" with "12345"
        /// in both password fields gives level 1, an enabled button and an orange warning.
        /// </summary>
        private void textBoxCreateUserName_TextChanged(object sender, EventArgs e)
        {
            timer1.Stop();
            int level = preCreateCheck();
            labelNewStatus.Visible = false;
            // Both labels are hidden, so editing one group also clears the other group's message.
            labelOldStatus.Visible = false;
            labelNewStatus.ForeColor = level == 1 ? System.Drawing.Color.Orange : System.Drawing.Color.Red;
            buttonCreate.Enabled = level <= 1;
            if (level > 0) timer1.Start();
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins. The name must be 4 to 12
        /// characters for which char.IsLetterOrDigit holds, which includes non-ASCII letters such
        /// as 'ä'. The short-password warning is reached only after every blocking check has
        /// passed.
        /// </summary>
        private int preCreateCheck()    
        {
            if (Program.IsRunningOnXP)
            {
                labelNewStatus.Text = "Das Erstellen von Accounts ist unter Windows XP nicht unterstützt.";
                return 2;
            }
            if (textBoxNewName.Text.Length < 4)
            {
                labelNewStatus.Text = "Der Benutzername ist zu kurz. Es müssen mindestens 4 Zeichen sein.";
                return 2;
            }
            if (textBoxNewName.Text.Length > 12)
            {
                labelNewStatus.Text = "Der Benutzername ist zu lang. Es dürfen maximal 12 Zeichen sein.";
                return 2;
            }
            if (!textBoxNewName.Text.All(char.IsLetterOrDigit))
            {
                labelNewStatus.Text = "Der Benutzername enthält ungültige Zeichen.\r\nEs sind nur Buchstaben und Zahlen erlaubt.";
                return 2;
            }
            if (textBoxNewPass1.Text.Length < 1)
            {
                labelNewStatus.Text = "Das Passwort ist leer.";
                return 2;
            }
            if (textBoxNewPass1.Text != textBoxNewPass2.Text)
            {
                labelNewStatus.Text = "Beide Passwörter stimmen nicht überein.";
                return 2;
            }
            if (textBoxNewMail.Text.Length > 0 && (!textBoxNewMail.Text.Contains('@') || !textBoxNewMail.Text.Contains('.')))
            {
                labelNewStatus.Text = "Die Email-Addresse ist ungültig.";
                return 2;
            }
            if (textBoxNewPass1.Text.Length < 6)
            {
                labelNewStatus.Text = "Das Passwort ist sehr kurz. Benutzen sie lieber ein längeres Passwort.";
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Shows whatever message preCreateCheck last wrote. The timer is not stopped here, so it
        /// keeps ticking until the next edit stops it.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            labelNewStatus.Visible = true;
        }

        /// <summary>
        /// On Windows XP the server check is skipped and the entered credentials are stored as they
        /// are.
        /// </summary>
        private void buttonUseOld_Click(object sender, EventArgs e)
        {
            if (Program.IsRunningOnXP)
            {
                Program.UserName = textBoxOldName.Text;
                Program.PassWord = textBoxOldPass.Text;
                Program.SavePassword = checkBoxOldPassSave.Checked;
                Program.SaveConfig();
                Program.NextFrame = 0;
                return;
            }
            Program.LOGDEBUG("Register: starte Account prüfen. login=" + textBoxOldName.Text + " pass=" + new string('*', textBoxOldPass.Text.Length));
            NameValueCollection postData = new NameValueCollection();
            postData["login"] = textBoxOldName.Text;
            postData["pass"] = textBoxOldPass.Text;
            labelOldStatus.Text = "Der Account \"" + textBoxOldName.Text + "\" wird geprüft...";
            labelOldStatus.Visible = true;
            labelOldStatus.ForeColor = System.Drawing.Color.Black;
            buttonUseOld.Enabled = false;
            WebClient httpClient = new WebClient();
            httpClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(old_UploadValuesCompleted);
            httpClient.UploadValuesAsync(new Uri(Program.HTTPS + "calririo.com/imocon4/check.php"), postData);
        }

        /// <summary>
        /// Uses the same level scheme as preCreateCheck. Only an empty name or password blocks; an
        /// overlong name, non-alphanumeric characters or Windows XP only warn.
        /// </summary>
        private int preUseOldCheck()
        {
            if (textBoxOldName.Text.Length < 1)
            {
                labelOldStatus.Text = "Der Benutzername ist leer.";
                return 2;
            }
            if (textBoxOldPass.Text.Length < 1)
            {
                labelOldStatus.Text = "Das Passwort ist leer.";
                return 2;
            }
            if (textBoxOldName.Text.Length > 12)
            {
                labelOldStatus.Text = "Der Benutzername länger als 12 Zeichen. Das kann zu Problemen führen.";
                return 1;
            }
            if (!textBoxOldName.Text.All(char.IsLetterOrDigit))
            {
                labelOldStatus.Text = "Der Benutzername enthält Sondereichen. Das kann zu Problemen führen.";
                return 1;
            }
            if (Program.IsRunningOnXP)
            {
                labelOldStatus.Text = "Die Überprüfung des Passworts unter Windows XP wird nicht unterstützt.";
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Mirrors new_UploadValuesCompleted for the existing-account group: success is a response
        /// containing "ok".
        /// </summary>
        private void old_UploadValuesCompleted(object sender, UploadValuesCompletedEventArgs e)
        {
            string response;
            if (e.Error != null)
            {
                response = e.Error.Message;
                Program.LOGDEBUG("Register: response bei Account prüfen: Error (" + response + ")");
            }
            else
            {
                response = Encoding.UTF8.GetString(e.Result);
                Program.LOGDEBUG("Register: response bei Account prüfen: " + response);
            }
            if (response.Contains("ok"))
            {
                Program.ConfigChanged = Program.UserName != textBoxOldName.Text || Program.PassWord != textBoxOldPass.Text || Program.SavePassword != checkBoxOldPassSave.Checked;
                Program.UserName = textBoxOldName.Text;
                Program.PassWord = textBoxOldPass.Text;
                Program.SavePassword = checkBoxOldPassSave.Checked;
                Program.SaveConfig();
                Program.NextFrame = 0;
            }
            else
            {
                labelOldStatus.Text = "Fehler: " + response;
                labelOldStatus.Visible = true;
                labelOldStatus.ForeColor = System.Drawing.Color.Red;
            }
            buttonUseOld.Enabled = true;
        }

        /// <summary>
        /// Shared by the existing-account name and password fields. It restarts timer2 on each
        /// edit.
        /// </summary>
        private void textBoxOldName_TextChanged(object sender, EventArgs e)
        {
            timer2.Stop();
            int level = preUseOldCheck();
            labelNewStatus.Visible = false;
            labelOldStatus.Visible = false;
            labelOldStatus.ForeColor = level == 1 ? System.Drawing.Color.Orange : System.Drawing.Color.Red;
            buttonUseOld.Enabled = level <= 1;
            if (level > 0) timer2.Start();
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Shows the message that preUseOldCheck last wrote.
            labelOldStatus.Visible = true;
        }
    }
}
