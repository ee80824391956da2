/*
 * Checks the login that reveals password-protected tab pages and group boxes, that the password
 * comes from the program's .config file, and that two dialog forms open and close. Hidden pages
 * are left out of tabControl1.TabPages, so their presence is tested by membership in that
 * collection. A login can be triggered by the button or by Return in the login box.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ServiceSoftware.Tests
{
    public class StartTests
    {
        [Fact]
        public void Login_WithPassword_ShowsProtectedPagesAndGroups()
        {
            using (var app = new App())
            {
                var tabs = app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>();
                Assert.DoesNotContain(app.Get<TabPage>("tabPage_ME"), tabs);
                Assert.False(app.Get<GroupBox>("groupBox_SystemDebugValues").Visible);

                app.Get<TextBox>("textBox_login").Text = "hwcfg";
                // Calling the KeyDown handler with Return logs in just as the button does.
                app.Call("textBox_login_KeyDown", null, new KeyEventArgs(Keys.Return));

                tabs = app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>();
                Assert.Contains(app.Get<TabPage>("tabPage_ME"), tabs);
                Assert.Contains(app.Get<TabPage>("tabPage_Control"), tabs);
                Assert.Contains(app.Get<TabPage>("tabPage_Debug"), tabs);
                Assert.True(app.Get<GroupBox>("groupBoxPowerStagePhaseMonitoring").Visible);
                Assert.False(app.Get<Button>("button_login").Enabled);
                Assert.True(Module1.isLogin_Request_enablePasswordProtectedContentInCode);
                // Login sets a static flag in Module1, which is reset here so that later tests in
                // the same process start logged out.
                Module1.isLogin_Request_enablePasswordProtectedContentInCode = false;
            }
        }

        [Fact]
        public void Login_WithWrongPassword_KeepsPagesHidden()
        {
            using (var app = new App())
            {
                app.Get<TextBox>("textBox_login").Text = "hwcfx";
                app.Click("button_login");

                Assert.DoesNotContain(app.Get<TabPage>("tabPage_ME"), app.Get<TabControl>("tabControl1").TabPages.Cast<TabPage>());
                // A wrong password empties the box and leaves the button enabled for another try.
                Assert.Equal("", app.Get<TextBox>("textBox_login").Text);
                Assert.True(app.Get<Button>("button_login").Enabled);
            }
        }

        [Fact]
        public void Login_PasswordIsTheConfigurationSetting()
        {
            // The password setting sits in the program's .config file beside its assembly. Its
            // value is swapped for a new one here, and the finally block writes the original back
            // so that other tests keep the usual password.
            string config = typeof(Form1).Assembly.Location + ".config";
            string original = File.ReadAllText(config);
            File.WriteAllText(config, original.Replace("value=\"hwcfg\"", "value=\"service2\""));
            try
            {
                using (var app = new App())
                {
                    app.Set("textBox_login", "hwcfg");
                    app.Click("button_login");
                    // The old password is now refused and the new one accepted.
                    Assert.True(app.Get<Button>("button_login").Enabled);
                    app.Set("textBox_login", "service2");
                    app.Click("button_login");
                    Assert.False(app.Get<Button>("button_login").Enabled);
                }
            }
            finally
            {
                File.WriteAllText(config, original);
            }
        }

        [Fact]
        public void Dialogs_Open()
        {
            using (var message = new OwnMessageForm())
            using (var instructions = new DisplayFormatStringInstructions())
            {
                // ShowMessage takes a title and a text; it shows the form with the title as its
                // caption.
                message.ShowMessage("Title", "Text");
                Assert.True(message.Visible);
                Assert.Equal("Title", message.Text);

                instructions.Show();
                // Close is expected to hide the form without disposing it.
                instructions.Close();
                Assert.False(instructions.Visible);
                Assert.False(instructions.IsDisposed);
            }
        }
    }
}
