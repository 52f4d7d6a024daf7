/*
 * Tests the program's own classes through the same calls the user interface makes. The constructor
 * points settings at a per-class folder and gives every test its own password file. Field and
 * Click use reflection to reach private controls and event handlers, so the forms are driven
 * without a mouse. The form tests build real Windows Forms objects, and MainForm runs with a timer
 * that answers its Open window.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using WM_Passwords;
using Xunit;

/// <summary>
/// Drives the program's own classes. The forms need an X display (xvfb-run); settings go to a
/// temporary XDG_CONFIG_HOME, set before Settings is first touched.
/// </summary>
public class WMPasswordsTests
{
    /// <summary>
    /// Static, so every test in one run shares this folder; the constructor sets the variable again
    /// before any Settings object is made.
    /// </summary>
    private static readonly string configHome = Path.Combine(Path.GetTempPath(), "wmp-tests-" + Guid.NewGuid().ToString("N"));
    private readonly string file;

    public WMPasswordsTests()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        file = Path.Combine(configHome, Guid.NewGuid().ToString("N"), "list.dat");
        // A new Settings replaces whatever an earlier test left in Global.Settings, so
        // MinPasswordLength or the saved colours cannot carry over.
        Global.Settings = new Settings();
        Global.Settings.PasswordFile = file;
    }

    private static Control Field(object form, string name)
    {
        // Throws NullReferenceException when no private instance field has this name, so a renamed
        // control fails the test at once.
        return (Control)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static void Click(object form, string handler)
    {
        // Handlers get a null sender and EventArgs.Empty; the handlers shown ignore both.
        form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
    }

    [Fact]
    public void ListRoundTripsItsTreeAndOpensOnlyWithItsCurrentPassword()
    {
        PwdItem folder = new PwdItem("Work");
        folder.Type = ItemType.Folder;
        PwdItem vpn = new PwdItem("VPN");
        vpn.Type = ItemType.Password;
        vpn.UserName = "bob";
        vpn.PassWord = "pw1";
        vpn.Notes = "note";
        folder.Items.Add(vpn);
        PasswordList list = new PasswordList();
        list.Password = "secret1";
        list.Items = new System.Collections.Generic.List<PwdItem> { folder };
        list.Serialize(file);

        PwdItem read = PasswordList.Deserialize("secret1", file).Items[0];
        Assert.Equal(ItemType.Folder, read.Type);
        Assert.Equal("Work", read.Title);
        Assert.Equal("pw1", read.Items[0].PassWord);
        Assert.Equal("note", read.Items[0].Notes);
        // A wrong password must make Deserialize throw, and the plain password text must not
        // appear in the file.
        Assert.ThrowsAny<Exception>(() => PasswordList.Deserialize("secret2", file));
        Assert.DoesNotContain("pw1", File.ReadAllText(file));

        // Saving again under a new password must lock out the old one, which is what a password
        // change depends on.
        list.Password = "newpass";
        list.Serialize(file);
        Assert.Equal("Work", PasswordList.Deserialize("newpass", file).Items[0].Title);
        Assert.ThrowsAny<Exception>(() => PasswordList.Deserialize("secret1", file));
    }

    [Fact]
    public void CreatePasswordWantsTheMinimumLengthTypedTwice()
    {
        Global.Settings.MinPasswordLength = 6;
        CreatePassword create = new CreatePassword();
        // Both boxes hold three characters, under the minimum of 6, so the length message is
        // expected even though they match.
        Field(create, "textBoxPassword").Text = "abc";
        Field(create, "textBoxRepeat").Text = "abc";
        Click(create, "buttonCreate_Click");
        Assert.Null(create.Password);
        Assert.Contains("at least 6", Field(create, "labelMessage").Text);

        // Only the first box changes, so it now has enough characters but differs from the "abc"
        // still in the repeat box.
        Field(create, "textBoxPassword").Text = "secret1";
        Click(create, "buttonCreate_Click");
        Assert.Null(create.Password);
        Assert.Contains("do not match", Field(create, "labelMessage").Text);

        Field(create, "textBoxRepeat").Text = "secret1";
        Click(create, "buttonCreate_Click");
        Assert.Equal("secret1", create.Password);
    }

    [Fact]
    public void CreatePasswordExitQuitsOnlyAtTheFirstStart()
    {
        CreatePassword first = new CreatePassword();
        Click(first, "menuItemExit_Click");
        Assert.True(first.Quit);

        CreatePassword change = new CreatePassword();
        // The boxes are filled with a valid password that the menu item must still throw away.
        change.ChangePasswordMode = true;
        Field(change, "textBoxPassword").Text = "secret1";
        Field(change, "textBoxRepeat").Text = "secret1";
        Click(change, "menuItemExit_Click");
        Assert.False(change.Quit);
        Assert.Null(change.Password);
    }

    [Fact]
    public void OpenRefusesAWrongOrEmptyPassword()
    {
        // The test relies on this call leaving a list locked with "secret1" at the configured
        // file, since Open accepts that password at the end.
        PasswordList.Deserialize("secret1", file);
        Open open = new Open();
        // Both a wrong password and an empty one must keep PasswordList null and show the same
        // message.
        foreach (string password in new[] { "secret2", "" })
        {
            Field(open, "textBoxPassword").Text = password;
            Click(open, "buttonOpen_Click");
            Assert.Null(open.PasswordList);
            Assert.Equal("Invalid password, try again!", Field(open, "labelMessage").Text);
        }
        Field(open, "textBoxPassword").Text = "secret1";
        Click(open, "buttonOpen_Click");
        Assert.NotNull(open.PasswordList);
    }

    [Fact]
    public void CheckForUpdateAsksTheUpdateSiteOverTls()
    {
        System.Net.Sockets.TcpListener proxy = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        proxy.Start();
        System.Net.IWebProxy previous = System.Net.WebRequest.DefaultWebProxy;
        // Every web request now goes through the loopback listener, which does nothing but record
        // the first line it receives.
        System.Net.WebRequest.DefaultWebProxy = new System.Net.WebProxy("http://" + proxy.LocalEndpoint, true);
        string requestLine = null;
        System.Threading.Thread answer = new System.Threading.Thread(delegate ()
        {
            using (System.Net.Sockets.TcpClient client = proxy.AcceptTcpClient())
            {
                // An HTTPS request through a proxy starts with a CONNECT line naming the host and
                // port 443.
                requestLine = new StreamReader(client.GetStream()).ReadLine();
            }
        });
        answer.Start();
        Click(new Open(), "menuItemCheckForUpdate_Click");
        // Join waits until the request line has been read; the default proxy is then restored so
        // other tests connect directly.
        answer.Join();
        proxy.Stop();
        System.Net.WebRequest.DefaultWebProxy = previous;
        Assert.StartsWith("CONNECT updates.example:443 ", requestLine);
    }

    [Fact]
    public void SettingsFormSavesToSettingsXmlAndCancelLeavesThem()
    {
        SettingsForm form = new SettingsForm();
        ((NumericUpDown)Field(form, "numericFontSize")).Value = 9;
        ((NumericUpDown)Field(form, "numericRed")).Value = 10;
        // Only font size, red and the file path change; the other fields keep the values the
        // constructor loaded.
        Field(form, "textBoxPasswordFile").Text = "/tmp/other.dat";
        Click(form, "menuItemSave_Click");

        Settings read = Settings.Deserialize();
        Assert.Equal(9, read.FontSize);
        // Green 220 and blue 255 are expected to be what a new Settings holds, since only red was
        // changed.
        Assert.Equal(System.Drawing.Color.FromArgb(10, 220, 255), read.FormBackColor);
        Assert.Equal("/tmp/other.dat", read.PasswordFile);

        form = new SettingsForm();
        ((NumericUpDown)Field(form, "numericFontSize")).Value = 20;
        Click(form, "menuItemCancel_Click");
        // Cancel must leave both the values in memory and the file on disk at the saved 9.
        Assert.Equal(9, Global.Settings.FontSize);
        Assert.Equal(9, Settings.Deserialize().FontSize);
    }

    /// <summary>
    /// The main window as the program starts it: a timer types the password into Open, then the
    /// menu handlers add a folder and a password inside it, and the saved file holds both.
    /// </summary>
    [Fact]
    public void MainFormSavesANewFolderAndAPasswordInsideIt()
    {
        PasswordList.Deserialize("secret1", file);
        // The timer starts before MainForm is created, because the Open window appears while the
        // main form starts up and blocks until a password is entered; its ticks run inside that
        // window's message loop.
        Timer timer = new Timer();
        timer.Interval = 100;
        timer.Tick += delegate
        {
            foreach (Form f in Application.OpenForms)
            {
                if (f is Open)
                {
                    // Stopping first keeps a later tick from typing into another Open window.
                    timer.Stop();
                    Field(f, "textBoxPassword").Text = "secret1";
                    Click(f, "buttonOpen_Click");
                    return;
                }
            }
        };
        timer.Start();
        MainForm main = new MainForm();
        main.Show();

        Click(main, "menuItemNewFolder_Click");
        Field(main, "txtTitle").Text = "Work";
        Click(main, "menuItemUpdate_Click");
        TreeView tree = (TreeView)Field(main, "tvPasswords");
        // The new folder is expected at root index 1; selecting it makes the next new password a
        // child of the folder.
        tree.SelectedNode = tree.Nodes[1];
        Click(main, "menuItemNewPassword_Click");
        Field(main, "txtTitle").Text = "VPN";
        Field(main, "txtPassword").Text = "pw1";
        Click(main, "menuItemUpdate_Click");
        main.Dispose();

        // Reading the file back with the same password checks what the form saved: the folder and
        // the password nested inside it.
        PwdItem folder = PasswordList.Deserialize("secret1", file).Items[0];
        Assert.Equal("Work", folder.Title);
        Assert.Equal("VPN", folder.Items[0].Title);
        Assert.Equal("pw1", folder.Items[0].PassWord);
    }
}
