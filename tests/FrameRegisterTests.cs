/*
 * Drives the account screen of a MainForm opened with no stored user. The helpers fill text boxes
 * by control name and click create or use-old. They then pump until Program.NextFrame is 0 or the
 * status label starts with Fehler, and return the label. The constructor resets Program's user
 * fields before each test so the form opens on this screen. Created accounts are checked in
 * accounts.json under the server root.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Quatalio;
using Xunit;

namespace Quatalio.Tests
{
    /// <summary>
    /// The account screen as MainForm shows it when no account is stored, against the stand-in.
    /// </summary>
    [Collection("Program")]
    public class FrameRegisterTests : IDisposable
    {
        private readonly ServerFixture _fx;
        private readonly MainForm _form;

        public FrameRegisterTests(ServerFixture fx)
        {
            _fx = fx;
            Program.ActionUninstall = false;
            Program.UserName = null;
            Program.PassWord = null;
            Program.SavePassword = false;
            _form = new MainForm();
            _form.Show();
        }

        public void Dispose()
        {
            _form.Dispose();
        }

        private T Get<T>(String name) where T : Control
        {
            // Find searches nested controls too. Single throws if the name is missing or found
            // twice.
            return (T)_form.Controls.Find(name, true).Single();
        }

        private void Type(String box, String text)
        {
            // Setting Text is enough to make the screen update its status label and buttons, as
            // the input test shows without any click.
            Get<TextBox>(box).Text = text;
        }

        private String CreateAccount(String name, String pass)
        {
            Type("textBoxNewName", name);
            Type("textBoxNewPass1", pass);
            Type("textBoxNewPass2", pass);
            Type("textBoxNewMail", name + "@example.org");
            Get<CheckBox>("checkBoxNewPassSave").Checked = true;
            Get<Button>("buttonCreate").PerformClick();
            // NextFrame dropping to 0 means the screen moved on after success. A label starting
            // with Fehler means the server refused.
            ServerFixture.Pump(() => Program.NextFrame == 0 || Get<Label>("labelNewStatus").Text.StartsWith("Fehler"));
            return Get<Label>("labelNewStatus").Text;
        }

        private String UseOld(String name, String pass)
        {
            Type("textBoxOldName", name);
            Type("textBoxOldPass", pass);
            Get<Button>("buttonUseOld").PerformClick();
            ServerFixture.Pump(() => Program.NextFrame == 0 || Get<Label>("labelOldStatus").Text.StartsWith("Fehler"));
            return Get<Label>("labelOldStatus").Text;
        }

        [Fact]
        public void CreatesAnAccountAndKeepsItInTheSettings()
        {
            // A distinct nine-value pattern shows that the reload below really reads the saved
            // settings back.
            Program.LanguageSettings = new byte[] { 1, 0, 1, 1, 0, 1, 0, 0, 1 };
            CreateAccount("Neuling1", "geheim123");
            Assert.Equal(0, Program.NextFrame);
            Assert.Contains("\"login\": \"Neuling1\"", File.ReadAllText(Path.Combine(_fx.Root, "accounts.json")));
            Assert.Equal("Neuling1", Program.UserName);
            Assert.Equal("geheim123", Program.PassWord);
            Assert.True(Program.SavePassword);
            // The user settings hold a password element but not the plain password.
            String settings = File.ReadAllText(Path.Combine(Program.userPath, Program.Settings));
            Assert.Contains("<password>", settings);
            Assert.DoesNotContain("geheim123", settings);

            Program.UserName = Program.PassWord = null;
            Program.SavePassword = false;
            Program.LanguageSettings = new byte[9];
            // HTTPS is reset to the bare scheme, so the assertion shows that LoadConfig restores
            // the server address.
            Program.HTTPS = "https://";
            Program.LoadConfig();
            Assert.Equal(_fx.Url, Program.HTTPS);
            Assert.Equal("Neuling1", Program.UserName);
            Assert.Equal("geheim123", Program.PassWord);
            Assert.True(Program.SavePassword);
            Assert.Equal(new byte[] { 1, 0, 1, 1, 0, 1, 0, 0, 1 }, Program.LanguageSettings);

            // the global settings cannot be written: the user's are saved all the same
            String appPath = Program.appPath;
            // An appPath that does not exist makes the global settings unwritable. The user's
            // settings must still receive the new name.
            Program.appPath = Path.Combine(_fx.Temp, "missing");
            // NextFrame is moved away from 0 so that the pump in CreateAccount waits for this
            // attempt.
            Program.NextFrame = 1;
            try { CreateAccount("Neuling2", "geheim456"); }
            finally { Program.appPath = appPath; }
            Assert.Contains("<username>Neuling2</username>", File.ReadAllText(Path.Combine(Program.userPath, Program.Settings)));

            Program.NextFrame = 1;
            // The name differs from Neuling1 only in case, and it is still refused as taken.
            Assert.Equal("Fehler: Der Accountname ist schon vergeben.", CreateAccount("neuling1", "anders"));
        }

        [Fact]
        public void UsesAnExistingAccountOnlyWithTheRightPassword()
        {
            CreateAccount("Veteran", "passwort1");
            Program.UserName = Program.PassWord = null;
            Program.NextFrame = 1;
            UseOld("Veteran", "passwort1");
            Assert.Equal(0, Program.NextFrame);
            Assert.Equal("Veteran", Program.UserName);
            Assert.Equal("passwort1", Program.PassWord);

            Program.NextFrame = 1;
            // A wrong password leaves NextFrame at 1 and keeps the user name and password already
            // stored.
            Assert.Equal("Fehler: Accountname oder Passwort ist falsch.", UseOld("Veteran", "falsch"));
            Assert.Equal(1, Program.NextFrame);
            Assert.Equal("Veteran", Program.UserName);
            Assert.Equal("passwort1", Program.PassWord);
        }

        [Fact]
        public void ChecksTheInputBeforeItAsksTheServer()
        {
            // Matching passwords are filled first. Rules that leave a password null then start
            // from a valid pair.
            Type("textBoxNewPass1", "geheim1");
            Type("textBoxNewPass2", "geheim1");
            // Each rule gives a name, two passwords (null leaves the box as it is), the expected
            // label and an optional mail. The name is typed last so that its change runs the check
            // with the other boxes already set.
            foreach (var rule in new[] {
                new[] { "abc", null, null, "Der Benutzername ist zu kurz. Es müssen mindestens 4 Zeichen sein." },
                new[] { "abcdefghijklm", null, null, "Der Benutzername ist zu lang. Es dürfen maximal 12 Zeichen sein." },
                new[] { "abc_d", null, null, "Der Benutzername enthält ungültige Zeichen.\r\nEs sind nur Buchstaben und Zahlen erlaubt." },
                new[] { "abcd", "", "", "Das Passwort ist leer." },
                new[] { "abcd", "geheim1", "geheim2", "Beide Passwörter stimmen nicht überein." },
                new[] { "abcd", "geheim1", "geheim1", "Die Email-Addresse ist ungültig.", "ab.de" },
                new[] { "abcd", "geheim1", "geheim1", "Die Email-Addresse ist ungültig.", "a@bde" } })
            {
                Type("textBoxNewMail", rule.Length > 4 ? rule[4] : "");
                if (rule[1] != null) Type("textBoxNewPass1", rule[1]);
                if (rule[2] != null) Type("textBoxNewPass2", rule[2]);
                Type("textBoxNewName", rule[0]);
                Assert.Equal(rule[3], Get<Label>("labelNewStatus").Text);
                Assert.False(Get<Button>("buttonCreate").Enabled);
            }
            // With valid input, a 4-letter password only warns: the label shows a hint, but the
            // button is enabled.
            Type("textBoxNewMail", "a@b.de");
            Type("textBoxNewPass1", "kurz");
            Type("textBoxNewPass2", "kurz");
            Assert.Equal("Das Passwort ist sehr kurz. Benutzen sie lieber ein längeres Passwort.", Get<Label>("labelNewStatus").Text);
            Assert.True(Get<Button>("buttonCreate").Enabled);

            // For an existing account, empty fields block the button, while a long name or one
            // with symbols only warns. The fourth value is non-empty when the button should be
            // enabled.
            foreach (var rule in new[] {
                new[] { "", "x", "Der Benutzername ist leer.", "" },
                new[] { "alter", "", "Das Passwort ist leer.", "" },
                new[] { "abcdefghijklm", "x", "Der Benutzername länger als 12 Zeichen. Das kann zu Problemen führen.", "warnt" },
                new[] { "ab-c", "x", "Der Benutzername enthält Sondereichen. Das kann zu Problemen führen.", "warnt" } })
            {
                Type("textBoxOldName", rule[0]);
                Type("textBoxOldPass", rule[1]);
                Assert.Equal(rule[2], Get<Label>("labelOldStatus").Text);
                Assert.Equal(rule[3] != "", Get<Button>("buttonUseOld").Enabled);
            }
        }
    }
}
