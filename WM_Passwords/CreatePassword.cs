/*
 * Collects a new master password typed twice and hands it to the caller through Password once the
 * form closes. The Create button checks the length against Global.Settings.MinPasswordLength and
 * then that both boxes match, showing the reason in labelMessage when a check fails. The menu item
 * leaves Password null, and Quit tells the caller whether to end the program or just drop the
 * change. Global.Settings must be set before the form is built, since the constructor reads its
 * colour.
 */
using System;
using System.Windows.Forms;

namespace WM_Passwords
{
    /// <summary>
    /// Asks for a new master password, typed twice: at the first start, and from Menu > Change
    /// password with ChangePasswordMode set. Password stays null unless a valid one was given.
    /// </summary>
    public class CreatePassword : Form
    {
        private string password;
        private bool changePasswordMode = false;

        private System.Windows.Forms.MainMenu mainMenu1;
        private Label labelPassword;
        private TextBox textBoxPassword;
        private Label labelRepeat;
        private TextBox textBoxRepeat;
        private Button buttonCreate;
        private Label labelMessage;
        private MenuItem menuItemExit;
        /// <summary>
        /// Read by the caller after the form closes; only the menu item sets it, and only outside
        /// change mode.
        /// </summary>
        public bool Quit = false;

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.labelPassword = new System.Windows.Forms.Label();
            this.textBoxPassword = new System.Windows.Forms.TextBox();
            this.labelRepeat = new System.Windows.Forms.Label();
            this.textBoxRepeat = new System.Windows.Forms.TextBox();
            this.buttonCreate = new System.Windows.Forms.Button();
            this.labelMessage = new System.Windows.Forms.Label();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemExit);
            // 
            // labelPassword
            // 
            this.labelPassword.Location = new System.Drawing.Point(53, 25);
            this.labelPassword.Name = "labelPassword";
            this.labelPassword.Size = new System.Drawing.Size(134, 20);
            this.labelPassword.Text = "Enter new password:";
            // 
            // textBoxPassword
            // 
            this.textBoxPassword.Location = new System.Drawing.Point(53, 48);
            this.textBoxPassword.Name = "textBoxPassword";
            this.textBoxPassword.PasswordChar = '*';
            this.textBoxPassword.Size = new System.Drawing.Size(134, 21);
            this.textBoxPassword.TabIndex = 1;
            // 
            // labelRepeat
            // 
            this.labelRepeat.Location = new System.Drawing.Point(53, 75);
            this.labelRepeat.Name = "labelRepeat";
            this.labelRepeat.Size = new System.Drawing.Size(134, 20);
            this.labelRepeat.Text = "Repeat password:";
            // 
            // textBoxRepeat
            // 
            this.textBoxRepeat.Location = new System.Drawing.Point(53, 98);
            this.textBoxRepeat.Name = "textBoxRepeat";
            this.textBoxRepeat.PasswordChar = '*';
            this.textBoxRepeat.Size = new System.Drawing.Size(134, 21);
            this.textBoxRepeat.TabIndex = 2;
            // 
            // buttonCreate
            // 
            this.buttonCreate.Location = new System.Drawing.Point(88, 131);
            this.buttonCreate.Name = "buttonCreate";
            this.buttonCreate.Size = new System.Drawing.Size(64, 23);
            this.buttonCreate.TabIndex = 3;
            this.buttonCreate.Text = "Create";
            this.buttonCreate.Click += new System.EventHandler(this.buttonCreate_Click);
            // 
            // labelMessage
            // 
            this.labelMessage.Location = new System.Drawing.Point(15, 167);
            this.labelMessage.Name = "labelMessage";
            this.labelMessage.Size = new System.Drawing.Size(204, 45);
            this.labelMessage.Text = "_message_";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Text = "Exit";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // CreatePassword
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.labelMessage);
            this.Controls.Add(this.buttonCreate);
            this.Controls.Add(this.textBoxRepeat);
            this.Controls.Add(this.labelRepeat);
            this.Controls.Add(this.textBoxPassword);
            this.Controls.Add(this.labelPassword);
            this.Menu = this.mainMenu1;
            this.Name = "CreatePassword";
            this.Text = "WM Passwords";
            this.ResumeLayout(false);

        }
        public string Password { get { return password; } }

        /// <summary>
        /// In change mode the menu item cancels the change instead of quitting the program.
        /// </summary>
        public bool ChangePasswordMode
        {
            set
            {
                changePasswordMode = value;
                // Changes only the label; menuItemExit_Click reads changePasswordMode to decide
                // what the click means.
                menuItemExit.Text = value ? "Cancel" : "Exit";
            }
        }

        public CreatePassword()
        {
            InitializeComponent();
            this.BackColor = Global.Settings.FormBackColor;
            // Clears the placeholder text that the designer gives the label.
            labelMessage.Text = String.Empty;
        }

        private void buttonCreate_Click(object sender, EventArgs e)
        {
            // The length check runs first, so a short entry reports the minimum even when the two
            // boxes also differ.
            if (textBoxPassword.Text.Length < Global.Settings.MinPasswordLength)
            {
                labelMessage.Text = String.Format("The password must be at least {0} characters long!", Global.Settings.MinPasswordLength);
            }
            else if (textBoxPassword.Text != textBoxRepeat.Text)
            {
                labelMessage.Text = "The passwords do not match, try again!";
            }
            else
            {
                // Set only after both checks pass, so a closed form with a non-null Password
                // always holds a confirmed entry.
                password = textBoxPassword.Text;
                this.Close();
            }
        }

        private void menuItemExit_Click(object sender, EventArgs e)
        {
            Quit = !changePasswordMode;
            // Drops any earlier accepted value, so a cancelled change always leaves Password null.
            password = null;
            this.Close();
        }
    }
}
