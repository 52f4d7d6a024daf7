/*
 * A password prompt form: the typed password is used to decrypt and load the configured password
 * file, and the caller reads the result through the PasswordList property once the form closes.
 * The form closes in three ways: a successful open leaves the list set; a change of password file
 * in Settings leaves it null with Quit false; Exit leaves it null with Quit true. Colour and file
 * path come from the shared Global.Settings object, which SettingsForm edits. A failed attempt
 * keeps the form open and shows a message.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using VersionInfo = LanlaTor.VersionInfo;
using LanlaTor.Utilities;
using System.Threading;

namespace WM_Passwords
{
    public class Open : Form
    {
        private IContainer components;

        private PasswordList pwdList;

        private System.Windows.Forms.MainMenu mainMenu1;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Button buttonOpen;
        private Label labelMessage;
        private MenuItem menuItemMain;
        private MenuItem menuItemExit;
        private MenuItem menuItemAbout;
        private MenuItem menuItemSettings;
        private MenuItem menuItemCheckForUpdate;
        /// <summary>
        /// Set only by Exit, so it is the only way to tell an explicit exit apart from a close
        /// caused by a changed password file, since both leave the list null.
        /// </summary>
        public bool Quit = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.buttonOpen = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.menuItemMain = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItemSettings = new System.Windows.Forms.MenuItem();
            this.menuItemCheckForUpdate = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemMain);
            this.mainMenu1.MenuItems.Add(this.menuItemExit);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(70, 25);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(100, 20);
            this.labelPassword.Text = "Enter password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(53, 48);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(134, 21);
            this.textBoxPassword.TabIndex = 1;
            // 
            // buttonOpen
            // 
            this.buttonOpen.Location = new System.Drawing.Point(88, 101);
            this.buttonOpen.Name = "buttonOpen";
            this.buttonOpen.Size = new System.Drawing.Size(64, 20);
            this.buttonOpen.TabIndex = 2;
            this.buttonOpen.Text = "Open";
            this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(15, 137);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(204, 45);
            this.labelMessage.Text = "_message_";
            // 
            // menuItemMain
            // 
            this.menuItemMain.MenuItems.Add(this.menuItemAbout);
            this.menuItemMain.MenuItems.Add(this.menuItemSettings);
            this.menuItemMain.MenuItems.Add(this.menuItemCheckForUpdate);
            this.menuItemMain.Text = "Menu";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Text = "About";
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItemSettings
            // 
            this.menuItemSettings.Text = "Settings";
            this.menuItemSettings.Click += new System.EventHandler(this.menuItemSettings_Click);
            // 
            // menuItemCheckForUpdate
            // 
            this.menuItemCheckForUpdate.Text = "Check for update";
            this.menuItemCheckForUpdate.Click += new System.EventHandler(this.menuItemCheckForUpdate_Click);
            // 
            // Open
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonOpen);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Menu = this.mainMenu1;
            this.Name = "Open";
            this.Text = "WM Passwords";
            this.ResumeLayout(false);

        }
        public PasswordList PasswordList { get { return pwdList; } }

        public Open()
        {   // Required for Windows Form Designer support
            InitializeComponent();
            this.BackColor = Global.Settings.FormBackColor;
            // Clears the designer's placeholder text so that nothing shows until an attempt fails.
            labelMessage.Text = String.Empty;
        }

        private void buttonOpen_Click(object sender, EventArgs e)
        {
            // Any exception from Deserialize is reported as a wrong password, whether the key was
            // wrong, the XML was corrupt or the file could not be read.
            try
            {
                pwdList = PasswordList.Deserialize(textBoxPassword.Text, Global.Settings.PasswordFile);
                this.Close();
            }
            catch
            {   
                // Resets the list so that no value from an earlier attempt survives a failure.
                pwdList = null;
                labelMessage.Text = "Invalid password, try again!";
            }
        }

        private void menuItemAbout_Click(object sender, EventArgs e)
        {
            Thread.Sleep(500);
            string s = String.Format("- {0} -\n\nVersion: {1}\n{2}"
                , Utils.AssemblyProduct
                , VersionInfo.LatestVersion.ChangeVersionDepth(Utils.AssemblyVersion, 3)
                , Utils.AssemblyCopyright);
            MessageBox.Show(s, "About WM Passwords");
        }

        private void menuItemSettings_Click(object sender, EventArgs e)
        {
            string oldPasswordFile = Global.Settings.PasswordFile;
            SettingsForm f = new SettingsForm();
            f.ShowDialog();
            f.Dispose();
            // Reapplied because the settings dialog may have changed the colour.
            this.BackColor = Global.Settings.FormBackColor;
            // A list loaded from the old path no longer matches the configured file, so the form
            // closes with a null list while Quit stays false, unlike Exit.
            if (oldPasswordFile != Global.Settings.PasswordFile)
            {
                pwdList = null;
                this.Close();
            }
        }

        private void menuItemCheckForUpdate_Click(object sender, EventArgs e)
        {
            string url_version = "https://updates.example/WM_Passwords/Download/";
            string url_program = "https://updates.example/WM_Passwords";
            VersionInfo.LatestVersion.CheckUpdate(url_version, Utils.AssemblyVersion, url_program, true);
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Quit = true;
            pwdList = null;
            this.Close();
        }

    }
}
