/*
 * Shows the values in Global.Settings as numeric and text fields and copies them back when Save is
 * chosen. InitializeComponent builds the rows through AddNumeric and AddRow, which stack a label
 * and a field per row. The constructor then fills each field from Global.Settings. Save writes
 * every field back and calls Serialize; Cancel only closes, so nothing changes.
 */
using System;
using System.Windows.Forms;

namespace WM_Passwords
{
    /// <summary>
    /// Edits Global.Settings: Save writes them to Settings.xml, Cancel leaves them as they were.
    /// </summary>
    public class SettingsForm : Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private MenuItem menuItemSave;
        private MenuItem menuItemCancel;
        private NumericUpDown numericAutoCloseTime;
        private NumericUpDown numericRed;
        private NumericUpDown numericGreen;
        private NumericUpDown numericBlue;
        private NumericUpDown numericFontSize;
        private NumericUpDown numericMinPasswordLength;
        private TextBox textBoxPasswordFile;

        private void InitializeComponent()
        {
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItemSave = new System.Windows.Forms.MenuItem();
            this.menuItemCancel = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItemSave);
            this.mainMenu1.MenuItems.Add(this.menuItemCancel);
            // 
            // menuItemSave
            // 
            this.menuItemSave.Text = "Save";
            this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
            // 
            // menuItemCancel
            // 
            this.menuItemCancel.Text = "Cancel";
            this.menuItemCancel.Click += new System.EventHandler(this.menuItemCancel_Click);
            // 
            // fields, one row each
            // 
            this.numericAutoCloseTime = AddNumeric("Auto close (s):", 1, 86400);
            this.numericRed = AddNumeric("Back color red:", 0, 255);
            this.numericGreen = AddNumeric("Back color green:", 0, 255);
            this.numericBlue = AddNumeric("Back color blue:", 0, 255);
            this.numericFontSize = AddNumeric("Font size:", 6, 72);
            this.numericMinPasswordLength = AddNumeric("Min. password length:", 1, 64);
            this.textBoxPasswordFile = new System.Windows.Forms.TextBox();
            AddRow("Password file:", this.textBoxPasswordFile);
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Menu = this.mainMenu1;
            this.Name = "SettingsForm";
            this.Text = "Settings";
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The minimum and maximum bound what the user can pick and also what the constructor may
        /// load from Global.Settings.
        /// </summary>
        private NumericUpDown AddNumeric(string text, int minimum, int maximum)
        {
            NumericUpDown numeric = new NumericUpDown();
            numeric.Minimum = minimum;
            numeric.Maximum = maximum;
            AddRow(text, numeric);
            return numeric;
        }

        /// <summary>
        /// Puts a label and its field on the next row of the form.
        /// </summary>
        private void AddRow(string text, Control field)
        {
            // Each earlier row added two controls, so Count / 2 is the row index; the third row
            // (Count 4) lands at y = 10 + 27 * 2 = 64, with its label at 65. This holds only while
            // AddRow adds every control, because the menu is not in Controls.
            int y = 10 + 27 * (this.Controls.Count / 2);
            Label label = new Label();
            label.Location = new System.Drawing.Point(5, y + 1);
            label.Size = new System.Drawing.Size(125, 20);
            label.Text = text;
            field.Location = new System.Drawing.Point(133, y);
            field.Size = new System.Drawing.Size(100, 21);
            // The row index doubles as the tab order, so Tab moves down the rows in the order they
            // were added.
            field.TabIndex = this.Controls.Count / 2;
            this.Controls.Add(label);
            this.Controls.Add(field);
        }

        public SettingsForm()
        {
            InitializeComponent();
            this.BackColor = Global.Settings.FormBackColor;

            // A stored value outside the row's range, such as a font size of 5, makes the
            // NumericUpDown Value setter throw ArgumentOutOfRangeException.
            numericAutoCloseTime.Value = Global.Settings.AutoCloseTime;
            numericRed.Value = Global.Settings.BackColorRed;
            numericGreen.Value = Global.Settings.BackColorGreen;
            numericBlue.Value = Global.Settings.BackColorBlue;
            numericFontSize.Value = Global.Settings.FontSize;
            numericMinPasswordLength.Value = Global.Settings.MinPasswordLength;
            textBoxPasswordFile.Text = Global.Settings.PasswordFile;
        }

        private void menuItemSave_Click(object sender, EventArgs e)
        {
            // The casts drop nothing, because the fields keep the default of no decimal places.
            Global.Settings.AutoCloseTime = (int)numericAutoCloseTime.Value;
            Global.Settings.BackColorRed = (int)numericRed.Value;
            Global.Settings.BackColorGreen = (int)numericGreen.Value;
            Global.Settings.BackColorBlue = (int)numericBlue.Value;
            Global.Settings.FontSize = (int)numericFontSize.Value;
            Global.Settings.MinPasswordLength = (int)numericMinPasswordLength.Value;
            Global.Settings.PasswordFile = textBoxPasswordFile.Text;
            // Serialize runs only after every field has been copied, so the saved file and
            // Global.Settings match.
            Global.Settings.Serialize();
            this.Close();
        }

        private void menuItemCancel_Click(object sender, EventArgs e)
        {
            // The fields were only copies, so closing here leaves Global.Settings and the saved
            // file untouched.
            this.Close();
        }
    }
}
