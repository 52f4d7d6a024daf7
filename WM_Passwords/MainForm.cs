/*
 * Runs the main window of a password keeper: on start it opens or creates the password list file,
 * shows the list's items as a tree of folders and passwords, and lets the user add, edit, delete
 * and save them. The tree is the working copy: edits change the PwdItem objects held in node Tags,
 * and SaveUpdate rebuilds the list from the tree and writes it to the file. A node waiting in
 * newNode is put into the tree only when Update runs. A timer closes the form once a deadline
 * passes, and most user actions push that deadline ahead through KeepAlive. The controls sit on a
 * tall panel that moves up and down when the user drags it or when a field gets focus.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using LanlaTor.Utilities;

namespace WM_Passwords
{
	/// <summary>
	/// Holds the open list, the tree built from it and the edit fields; closing happens only
	/// through Close, from Exit or from the timer.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private const int autoCloseTime = 3;

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.TextBox txtTitle;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label lblUser;
		private System.Windows.Forms.TextBox txtUserName;
		private System.Windows.Forms.Label lblPwd;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.MenuItem menuItemMain;
		private System.Windows.Forms.MenuItem menuItemExit;
		private System.Windows.Forms.MenuItem menuItemNewPassword;
		private System.Windows.Forms.MenuItem menuItemDelete;
		private System.Windows.Forms.MenuItem menuItemUpdate;
		private System.Windows.Forms.MenuItem menuItemChangePassword;
		private System.Windows.Forms.MenuItem menuItemEdit;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Windows.Forms.TextBox txtNote;
		private System.Windows.Forms.Label lblNote;
		private System.Windows.Forms.TreeView tvPasswords;
		private System.Windows.Forms.MenuItem menuItemNewFolder;
		private System.Windows.Forms.MenuItem menuItemSettings;
		private System.Windows.Forms.MenuItem menuCheckForUpdate;
		private System.Windows.Forms.Panel panel;

		/// <summary>
		/// The list opened at start; SaveUpdate replaces its Items with a copy rebuilt from the
		/// tree before every write.
		/// </summary>
		private PasswordList pwdList;
		/// <summary>
		/// The moment after which the next timer tick closes the form; KeepAlive moves it forward.
		/// </summary>
		private DateTime dtAutoClose;
		/// <summary>
		/// The tree node being edited, set only to nodes that carry a PwdItem in Tag; null when
		/// nothing is selected, when the root "." node is chosen, or after a delete.
		/// </summary>
		private TreeNode selectedNode;
		/// <summary>
		/// A node built by New password or New folder that is not in the tree yet; Update adds it,
		/// and selecting a node drops it.
		/// </summary>
		private TreeNode newNode;

		/// <summary>
		/// A Windows Forms timer, so Tick runs on the UI thread and may call Close directly.
		/// </summary>
		private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();

		protected override void Dispose( bool disposing )
		{
			if ( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The 240 x 900 panel is placed at y = -250 inside a 340 high form, so the tree at y = 254
		/// shows 4 px below the top and the fields below it are reached by scrolling. KeyPreview
		/// lets the form's KeyDown see keys before the focused control does.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu1 = new System.Windows.Forms.MainMenu();
			this.menuItemMain = new System.Windows.Forms.MenuItem();
			this.menuItemAbout = new System.Windows.Forms.MenuItem();
			this.menuCheckForUpdate = new System.Windows.Forms.MenuItem();
			this.menuItemChangePassword = new System.Windows.Forms.MenuItem();
			this.menuItemSettings = new System.Windows.Forms.MenuItem();
			this.menuItemExit = new System.Windows.Forms.MenuItem();
			this.menuItemEdit = new System.Windows.Forms.MenuItem();
			this.menuItemNewPassword = new System.Windows.Forms.MenuItem();
			this.menuItemNewFolder = new System.Windows.Forms.MenuItem();
			this.menuItemUpdate = new System.Windows.Forms.MenuItem();
			this.menuItemDelete = new System.Windows.Forms.MenuItem();
			this.txtTitle = new System.Windows.Forms.TextBox();
			this.labelTitle = new System.Windows.Forms.Label();
			this.lblUser = new System.Windows.Forms.Label();
			this.txtUserName = new System.Windows.Forms.TextBox();
			this.lblPwd = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.txtNote = new System.Windows.Forms.TextBox();
			this.lblNote = new System.Windows.Forms.Label();
			this.tvPasswords = new System.Windows.Forms.TreeView();
			this.panel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();

			this.mainMenu1.MenuItems.Add( this.menuItemMain );
			this.mainMenu1.MenuItems.Add( this.menuItemEdit );

			this.menuItemMain.MenuItems.Add( this.menuItemAbout );
			this.menuItemMain.MenuItems.Add( this.menuCheckForUpdate );
			this.menuItemMain.MenuItems.Add( this.menuItemChangePassword );
			this.menuItemMain.MenuItems.Add( this.menuItemSettings );
			this.menuItemMain.MenuItems.Add( this.menuItemExit );
			this.menuItemMain.Text = "Menu";

			this.menuItemAbout.Text = "About";
			this.menuItemAbout.Click += new System.EventHandler( this.menuItemAbout_Click );

			this.menuCheckForUpdate.Text = "Check for Update";
			this.menuCheckForUpdate.Click += new System.EventHandler( this.menuCheckForUpdate_Click );

			this.menuItemChangePassword.Text = "Change password";
			this.menuItemChangePassword.Click += new System.EventHandler( this.menuItemChangePassword_Click );

			this.menuItemSettings.Text = "Settings";
			this.menuItemSettings.Click += new System.EventHandler( this.menuItemSettings_Click );

			this.menuItemExit.Text = "Exit";
			this.menuItemExit.Click += new System.EventHandler( this.menuItemExit_Click );

			this.menuItemEdit.MenuItems.Add( this.menuItemNewPassword );
			this.menuItemEdit.MenuItems.Add( this.menuItemNewFolder );
			this.menuItemEdit.MenuItems.Add( this.menuItemUpdate );
			this.menuItemEdit.MenuItems.Add( this.menuItemDelete );
			this.menuItemEdit.Text = "Edit";

			this.menuItemNewPassword.Text = "New password";
			this.menuItemNewPassword.Click += new System.EventHandler( this.menuItemNewPassword_Click );

			this.menuItemNewFolder.Text = "New folder";
			this.menuItemNewFolder.Click += new System.EventHandler( this.menuItemNewFolder_Click );

			this.menuItemUpdate.Text = "Update";
			this.menuItemUpdate.Click += new System.EventHandler( this.menuItemUpdate_Click );

			this.menuItemDelete.Text = "Delete";
			this.menuItemDelete.Click += new System.EventHandler( this.menuItemDelete_Click );

			this.txtTitle.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtTitle.Location = new System.Drawing.Point( 80, 480 );
			this.txtTitle.Name = "txtTitle";
			this.txtTitle.Size = new System.Drawing.Size( 143, 21 );
			this.txtTitle.TabIndex = 1;
			this.txtTitle.GotFocus += new System.EventHandler( this.ScrollOnFocus );

			this.labelTitle.Location = new System.Drawing.Point( 18, 481 );
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size( 59, 20 );
			this.labelTitle.Text = "Title:";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.lblUser.Location = new System.Drawing.Point( 18, 508 );
			this.lblUser.Name = "lblUser";
			this.lblUser.Size = new System.Drawing.Size( 59, 20 );
			this.lblUser.Text = "User:";
			this.lblUser.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.txtUserName.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtUserName.Location = new System.Drawing.Point( 80, 507 );
			this.txtUserName.Name = "txtUserName";
			this.txtUserName.Size = new System.Drawing.Size( 143, 21 );
			this.txtUserName.TabIndex = 2;
			this.txtUserName.GotFocus += new System.EventHandler( this.ScrollOnFocus );

			this.lblPwd.Location = new System.Drawing.Point( 12, 535 );
			this.lblPwd.Name = "lblPwd";
			this.lblPwd.Size = new System.Drawing.Size( 65, 20 );
			this.lblPwd.Text = "Password:";
			this.lblPwd.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.txtPassword.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtPassword.Location = new System.Drawing.Point( 80, 534 );
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.PasswordChar = '*';
			this.txtPassword.Size = new System.Drawing.Size( 143, 21 );
			this.txtPassword.TabIndex = 3;
			this.txtPassword.GotFocus += new System.EventHandler( this.txtPassword_GotFocus );
			this.txtPassword.LostFocus += new System.EventHandler( this.txtPassword_LostFocus );

			this.txtNote.AcceptsReturn = true;
			this.txtNote.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.txtNote.Location = new System.Drawing.Point( 80, 561 );
			this.txtNote.Multiline = true;
			this.txtNote.Name = "txtNote";
			this.txtNote.Size = new System.Drawing.Size( 143, 119 );
			this.txtNote.TabIndex = 4;
			this.txtNote.GotFocus += new System.EventHandler( this.ScrollOnFocus );

			this.lblNote.Location = new System.Drawing.Point( 12, 569 );
			this.lblNote.Name = "lblNote";
			this.lblNote.Size = new System.Drawing.Size( 65, 20 );
			this.lblNote.Text = "Note:";
			this.lblNote.TextAlign = System.Drawing.ContentAlignment.TopRight;

			this.tvPasswords.Anchor = ( (System.Windows.Forms.AnchorStyles)( ( ( System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left ) | System.Windows.Forms.AnchorStyles.Right ) ) );
			this.tvPasswords.Location = new System.Drawing.Point( 18, 254 );
			this.tvPasswords.Name = "tvPasswords";
			this.tvPasswords.Size = new System.Drawing.Size( 205, 220 );
			this.tvPasswords.TabIndex = 0;
			this.tvPasswords.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler( this.tvPasswords_AfterCollapse );
			this.tvPasswords.AfterSelect += new System.Windows.Forms.TreeViewEventHandler( this.tvPasswords_AfterSelect );
			this.tvPasswords.GotFocus += new System.EventHandler( this.ScrollOnFocus );
			this.tvPasswords.AfterExpand += new System.Windows.Forms.TreeViewEventHandler( this.tvPasswords_AfterExpand );

			this.panel.AutoScroll = true;
			this.panel.Controls.Add( this.txtNote );
			this.panel.Controls.Add( this.txtTitle );
			this.panel.Controls.Add( this.tvPasswords );
			this.panel.Controls.Add( this.labelTitle );
			this.panel.Controls.Add( this.lblNote );
			this.panel.Controls.Add( this.txtUserName );
			this.panel.Controls.Add( this.lblUser );
			this.panel.Controls.Add( this.lblPwd );
			this.panel.Controls.Add( this.txtPassword );
			this.panel.Location = new System.Drawing.Point( 0, -250 );
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size( 240, 900 );
			this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler( this.panel_MouseMove );
			this.panel.MouseDown += new System.Windows.Forms.MouseEventHandler( this.panel_MouseDown );
			this.panel.MouseUp += new System.Windows.Forms.MouseEventHandler( this.panel_MouseUp );

			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size( 240, 340 );
			this.Controls.Add( this.panel );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.KeyPreview = true;
			this.Menu = this.mainMenu1;
			this.Name = "MainForm";
			this.Text = "WM Passwords";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler( this.MainForm_KeyDown );
			this.panel.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		#endregion

		/// <summary>
		/// Order matters: settings are applied first, then a list is opened or created, then the
		/// tree and its images are built, and only then do the inactivity deadline and the 5 s
		/// timer start.
		/// </summary>
		public MainForm()
		{
			InitializeComponent();

			try
			{
				this.panel.BackColor = Global.Settings.FormBackColor;
				// Only the size comes from the settings; the font name and style are kept.
				this.tvPasswords.Font = new Font( this.tvPasswords.Font.Name, Global.Settings.FontSize, this.tvPasswords.Font.Style );
			}
			catch
			{
				// Any failure while reading the settings ends the constructor here with this one
				// message.
				throw new Exception( "Failed to read the settingsfile!" );
			}

			// Repeats until a list is open: a CreatePassword dialog left without a password, a
			// failed create, or an Open dialog giving no list shows the prompt again; only Quit
			// leaves the loop.
			do
			{
				if ( !System.IO.File.Exists( Global.Settings.PasswordFile ) )
				{
					try
					{
						// No password file exists yet, so the user is asked for a password for a
						// new list.
						CreatePassword pwd = new CreatePassword();
						pwd.ShowDialog();

						if ( pwd.Quit )
						{
							MakeQuit();
							return;
						}
						else if ( pwd.Password != null )
						{
							// The new password and the file path are passed to
							// PasswordList.Deserialize; if it gives null, the loop asks again.
							pwdList = PasswordList.Deserialize( pwd.Password, Global.Settings.PasswordFile );
						}
					}
					catch
					{
						System.Windows.Forms.MessageBox.Show( "Failed to create and open password list!", "Exception", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 );
					}
				}
				else
				{
					Open wmOpen = new Open();
					wmOpen.ShowDialog();

					if ( wmOpen.Quit )
					{
						// The form is hidden and closed on the first tick; returning here leaves
						// the tree empty and the fields unset.
						MakeQuit();
						return;
					}

					// A null list from the Open dialog keeps the loop going and shows the dialog
					// again.
					pwdList = wmOpen.PasswordList;
				}
			} while ( pwdList == null );


			if ( pwdList == null )
			{
				timer.Interval = 100;
				timer.Tick += new EventHandler( timer_Tick );
				timer.Enabled = true;

				dtAutoClose = DateTime.Now.AddSeconds( -10 );
				return;
			}

			#region Fill TreeView
			// This root "." node has no Tag; FillPwdList skips it when saving, and selecting it
			// starts a new password entry.
			tvPasswords.Nodes.Add( "." );

			if ( pwdList.Items == null )
			{
				// Items may come back null, and SaveUpdate and FillTreeView both need a list to
				// work on.
				pwdList.Items = new System.Collections.Generic.List<PwdItem>();
			}

			FillTreeView( tvPasswords.Nodes, pwdList.Items );

			// The image list is attached after the nodes are made; the nodes keep only indexes,
			// which the ImageIndex constants must match.
			tvPasswords.ImageList = new ImageList();
			tvPasswords.ImageList.ImageSize = new Size( 16, 16 );
			tvPasswords.ImageList.Images.Add( Properties.Resources.FolderOpen16 );
			tvPasswords.ImageList.Images.Add( Properties.Resources.FolderClosed16 );
			tvPasswords.ImageList.Images.Add( Properties.Resources.Password16 );
			#endregion

			// Starts the first inactivity window; without it the deadline would keep its default,
			// which lies in the past, and the first tick would close the form.
			KeepAlive();

			timer.Interval = 5000;
			timer.Tick += new EventHandler( timer_Tick );
			timer.Enabled = true;

			// The form opens ready for a new password entry.
			menuItemNewPassword_Click( null, null );
		}

		/// <summary>
		/// Closing is put off to the first timer tick instead of done here; the deadline is set 10
		/// s in the past so that tick always closes, about 100 ms after the timer starts.
		/// </summary>
		private void MakeQuit()
		{
			this.Visible = false;
			timer.Interval = 100;
			timer.Tick += new EventHandler( timer_Tick );
			timer.Enabled = true;

			dtAutoClose = DateTime.Now.AddSeconds( -10 );
		}


		/// <summary>
		/// Walks the items depth first, adding one node per item with the item itself as Tag, so
		/// later edits to a node's PwdItem change the object that was loaded. Each node first gets
		/// the password image; folders then get a folder image and have their own Items filled in
		/// below them.
		/// </summary>
		private void FillTreeView( TreeNodeCollection tNodes, System.Collections.Generic.List<PwdItem> listItems )
		{
			TreeNode tNode = null;

			foreach ( PwdItem item in listItems )
			{
				tNode = new TreeNode( item.Title );
				tNode.Tag = item;
				tNode.ImageIndex = ImageIndex.Password;
				tNode.SelectedImageIndex = ImageIndex.Password;
				tNodes.Add( tNode );

				if ( item.Type == ItemType.Folder )
				{
					// A node just created is not expanded, so folders start with the closed image.
					SetTreeNodeImage( tNode );
					FillTreeView( tNode.Nodes, item.Items );
				}
			}
		}


		/// <summary>
		/// Rebuilds the saved list from the tree, so tree order becomes file order and a node's
		/// text becomes the title; user name, password, URL and notes are copied only for password
		/// items.
		/// </summary>
		private void FillPwdList( System.Collections.Generic.List<PwdItem> listItems, TreeNodeCollection tNodes )
		{
			PwdItem item;
			PwdItem itemNode;

			foreach ( TreeNode tn in tNodes )
			{
				// Nodes without a Tag, such as the root "." node, are left out of the saved list
				// together with anything under them.
				if ( tn.Tag != null )
				{
					item = (PwdItem)tn.Tag;
					itemNode = new PwdItem( tn.Text );
					itemNode.Type = item.Type;

					if ( item.Type == ItemType.Password )
					{
						itemNode.UserName = item.UserName;
						itemNode.PassWord = item.PassWord;
						itemNode.Url = item.Url;
						itemNode.Notes = item.Notes;
					}
					listItems.Add( itemNode );

					if ( item.Type == ItemType.Folder )
					{
						// The children are added to itemNode.Items, so the PwdItem built from a
						// title has to come with a list there.
						FillPwdList( itemNode.Items, tn.Nodes );
					}
				}
			}
		}


		/// <summary>
		/// Runs every 5 s (100 ms after MakeQuit) and closes only once the deadline has passed, so
		/// inactivity can run up to one interval past AutoCloseTime.
		/// </summary>
		private void timer_Tick( object sender, EventArgs e )
		{
			if ( DateTime.Now > dtAutoClose )
			{
				Close();
			}
		}

		/// <summary>
		/// With AutoCloseTime at 60 and a click at 12:00:00, the deadline becomes 12:01:00, and the
		/// form closes at the first 5 s tick after that.
		/// </summary>
		private void KeepAlive()
		{
			dtAutoClose = DateTime.Now.AddSeconds( Global.Settings.AutoCloseTime );
		}

		private void tvPasswords_AfterSelect( object sender, TreeViewEventArgs e )
		{
			KeepAlive();

			newNode = null;
			selectedNode = tvPasswords.SelectedNode;

			// The root "." node has no item, so choosing it goes back to new-password mode rather
			// than editing.
			if ( selectedNode.Tag == null )
			{
				selectedNode = null;
				menuItemNewPassword_Click( null, null );
				return;
			}

			PwdItem item = (PwdItem)selectedNode.Tag;
			txtTitle.Text = item.Title;
			if ( item.Type == ItemType.Password )
			{
				txtUserName.Text = item.UserName;
				txtPassword.Text = item.PassWord;
				txtNote.Text = item.Notes;

				EnableFields( true );
			}
			else if ( item.Type == ItemType.Folder )
			{
				// Choosing a folder keeps its title editable and hides the password fields; the
				// false argument keeps the title just loaded.
				ClearFields( false );
				EnableFields( false );
			}
		}

		/// <summary>
		/// The tree is the only source of truth: the list is cleared and rebuilt in full before
		/// every save.
		/// </summary>
		private void SaveUpdate()
		{
			KeepAlive();

			// Items is cleared in place, so pwdList keeps the same list object.
			pwdList.Items.Clear();
			FillPwdList( pwdList.Items, tvPasswords.Nodes );
			pwdList.Serialize( Global.Settings.PasswordFile );

			tvPasswords.Update();
		}

		private void menuItemExit_Click( object sender, EventArgs e )
		{
			// Leaving through Exit saves first; a close from the timer does not save.
			SaveUpdate();
			Close();
		}

		private void menuItemChangePassword_Click( object sender, EventArgs e )
		{
			KeepAlive();

			CreatePassword pwd = new CreatePassword();
			pwd.ChangePasswordMode = true;
			pwd.ShowDialog();

			// A null password means the dialog gave none; otherwise the file is written again at
			// once under the new password.
			if ( pwd.Password != null )
			{
				pwdList.Password = pwd.Password;
				pwdList.Serialize( Global.Settings.PasswordFile );
			}
		}

		/// <summary>
		/// The password shows in clear only while its box has focus.
		/// </summary>
		private void txtPassword_GotFocus( object sender, EventArgs e )
		{
			txtPassword.PasswordChar = '\0';
			ScrollOnFocus( sender, e );
		}

		private void txtPassword_LostFocus( object sender, EventArgs e )
		{
			txtPassword.PasswordChar = '*';
		}

		private void menuItemAbout_Click( object sender, EventArgs e )
		{
			// Blocks the UI thread for half a second before the message box shows.
			Thread.Sleep( 500 );

			string message = string.Format( "- {0} -\n\nVersion: {1}\n{2}", Utils.AssemblyProduct, LanlaTor.VersionInfo.LatestVersion.ChangeVersionDepth( Utils.AssemblyVersion, 3 ), Utils.AssemblyCopyright );
			MessageBox.Show( message, "About WM Passwords" );
		}

		private void menuItemNewPassword_Click( object sender, EventArgs e )
		{
			KeepAlive();

			// Only the fields and newNode are reset; the node stays off the tree until Update adds
			// it.
			ClearFields( true );
			EnableFields( true );

			newNode = new TreeNode();
			newNode.ImageIndex = ImageIndex.Password;
			newNode.SelectedImageIndex = ImageIndex.Password;

			PwdItem item = new PwdItem();
			item.Type = ItemType.Password;
			newNode.Tag = item;
		}

		private void menuItemNewFolder_Click( object sender, EventArgs e )
		{
			KeepAlive();

			ClearFields( true );
			EnableFields( false );

			PwdItem item = new PwdItem();
			item.Type = ItemType.Folder;

			newNode = new TreeNode();
			newNode.Tag = item;
			// The node is not in a tree and so is not expanded, which gives it the closed folder
			// image.
			SetTreeNodeImage( newNode );
		}

		private void menuItemUpdate_Click( object sender, EventArgs e )
		{
			KeepAlive();

			// Without a title, nothing changes, nothing is saved and the timer deadline still
			// moves.
			if ( txtTitle.Text == string.Empty )
			{
				MessageBox.Show( "Enter a Title", "Missing info", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1 );
				txtTitle.Focus();
				return;
			}

			// New items go inside a selected folder, next to a selected password, or at the top
			// level when nothing is selected.
			TreeNodeCollection nodes = tvPasswords.Nodes;
			if ( selectedNode != null && selectedNode.Tag != null )
			{
				PwdItem selectedItem = (PwdItem)selectedNode.Tag;

				if ( selectedItem.Type == ItemType.Folder )
				{
					// Example: with password "Mail" selected at the top level, Parent is null, so
					// nodes stays tvPasswords.Nodes and the new item is added at the top level
					// beside it.
					nodes = selectedNode.Nodes;
				}
				else if ( selectedNode.Parent != null )
				{
					nodes = selectedNode.Parent.Nodes;
				}
			}

			// A pending new node always wins over the selection; selecting a node clears it, so
			// Update then edits that node in place.
			if ( newNode != null )
			{
				PwdItem newItem = (PwdItem)newNode.Tag;
				newItem.Title = txtTitle.Text;
				newNode.Text = txtTitle.Text;

				if ( newItem.Type == ItemType.Password )
				{
					newItem.UserName = txtUserName.Text;
					newItem.PassWord = txtPassword.Text;
					newItem.Notes = txtNote.Text;
				}

				// The same node object is added once; newNode is cleared right after, so a second
				// Update cannot add it again.
				nodes.Add( newNode );
			}
			else if ( selectedNode != null )
			{
				PwdItem selectedItem = (PwdItem)selectedNode.Tag;

				DialogResult res = MessageBox.Show( "Are you sure you want to update \"" + selectedItem.Title + "\"?", "Update", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 );
				// Answering No leaves the tree and the fields as they are and skips the save.
				if ( res == DialogResult.No )
				{
					return;
				}

				selectedNode.Text = txtTitle.Text;
				selectedItem.Title = txtTitle.Text;
				if ( selectedItem.Type == ItemType.Password )
				{
					selectedItem.UserName = txtUserName.Text;
					selectedItem.PassWord = txtPassword.Text;
					selectedItem.Notes = txtNote.Text;
				}
			}

			// After any save the form returns to new-password mode.
			newNode = null;
			// Resetting first means the following save writes the tree while the fields already
			// show an empty new entry.
			menuItemNewPassword_Click( null, null );

			SaveUpdate();
		}

		private void menuItemDelete_Click( object sender, EventArgs e )
		{
			// Nothing happens when no item is selected, including when the root "." node is
			// chosen.
			if ( selectedNode == null )
			{
				return;
			}

			string message = string.Empty;
			// A folder with children is removed with all of them, and the message says so.
			if ( selectedNode.Nodes.Count > 0 )
			{
				message = string.Format( "Are you sure that you want to delete \"{0}\" and its sub items?", selectedNode.Text );
			}
			else
			{
				message = string.Format( "Are you sure that you want to delete \"{0}\"?", selectedNode.Text );
			}

			DialogResult res = MessageBox.Show( message, "Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1 );

			if ( res == DialogResult.Yes )
			{
				// Top-level nodes have no Parent and are removed from the tree's own collection.
				if ( selectedNode.Parent != null )
				{
					TreeNode parentNode = selectedNode.Parent;
					parentNode.Nodes.Remove( selectedNode );
				}
				else
				{
					tvPasswords.Nodes.Remove( selectedNode );
				}

				selectedNode = null;
			}

			// Saves even when the user answers No.
			SaveUpdate();
		}

		/// <summary>
		/// Folders pass false so the title loaded from the folder stays in its box.
		/// </summary>
		private void ClearFields( bool clearTitle )
		{
			if ( clearTitle )
			{
				txtTitle.Text = string.Empty;
			}
			txtUserName.Text = string.Empty;
			txtPassword.Text = string.Empty;
			txtNote.Text = string.Empty;
		}

		/// <summary>
		/// Fields are hidden rather than disabled, so a folder shows only its title.
		/// </summary>
		private void EnableFields( bool enable )
		{
			lblUser.Visible = enable;
			txtUserName.Visible = enable;
			lblPwd.Visible = enable;
			txtPassword.Visible = enable;
			lblNote.Visible = enable;
			txtNote.Visible = enable;
		}

		/// <summary>
		/// With KeyPreview on, Return in any field, the multiline note included, runs Update.
		/// </summary>
		private void MainForm_KeyDown( object sender, System.Windows.Forms.KeyEventArgs e )
		{
			if ( e.KeyCode == Keys.Return )
			{
				menuItemUpdate_Click( null, null );
			}
		}

		private void SetTreeNodeImage( TreeNode node )
		{
			if ( node.IsExpanded )
			{
				node.ImageIndex = ImageIndex.FolderOpen;
				node.SelectedImageIndex = ImageIndex.FolderOpen;
			}
			else
			{
				node.ImageIndex = ImageIndex.FolderClosed;
				node.SelectedImageIndex = ImageIndex.FolderClosed;
			}
			// Repaints the tree so the new image shows.
			tvPasswords.Update();
		}

		private void tvPasswords_AfterExpand( object sender, TreeViewEventArgs e )
		{
			SetTreeNodeImage( e.Node );
		}

		private void tvPasswords_AfterCollapse( object sender, TreeViewEventArgs e )
		{
			SetTreeNodeImage( e.Node );
		}

		/// <summary>
		/// Only the panel colour is applied again here; the font size is applied in the
		/// constructor.
		/// </summary>
		private void menuItemSettings_Click( object sender, EventArgs e )
		{
			KeepAlive();

			string prevPwdFile = Global.Settings.PasswordFile;

			SettingsForm settingsForm = new SettingsForm();
			settingsForm.ShowDialog();
			// The dialog is disposed as soon as it closes, since it is shown as a modal dialog.
			settingsForm.Dispose();

			this.panel.BackColor = Global.Settings.FormBackColor;

			// Called again because the settings dialog may have stayed open for longer than the
			// inactivity window.
			KeepAlive();

			// The new file is written before the old one is deleted; the other order would leave
			// no saved copy if the write failed.
			if ( prevPwdFile != Global.Settings.PasswordFile )
			{
				//  Save to new pwdfile
				SaveUpdate();

				// Delete previous pwdfile
				System.IO.File.Delete( prevPwdFile );
			}
		}

		private void menuCheckForUpdate_Click( object sender, EventArgs e )
		{
			LanlaTor.VersionInfo.LatestVersion.CheckUpdate( @"https://updates.example/WM_Passwords/Download/", Utils.AssemblyVersion, @"https://updates.example/WM_Passwords", true );
		}

		#region Panel Scrolling

		#region Drag Scrolling
		/// <summary>
		/// Point.Empty means no drag is under way, so a press exactly at (0,0) does not start one.
		/// </summary>
		private Point mouseDownPoint = Point.Empty;
		/// <summary>
		/// The point is kept in panel coordinates; MouseMove uses it as the anchor of the drag.
		/// </summary>
		private void panel_MouseDown( object sender, MouseEventArgs e )
		{
			mouseDownPoint = new Point( e.X, e.Y );
		}

		private void panel_MouseMove( object sender, MouseEventArgs e )
		{
			if ( mouseDownPoint != Point.Empty )
			{
				// The pointer's move since the press, in panel coordinates; moving the panel by it
				// keeps the pressed point under the pointer.
				Point d = new Point( e.X - mouseDownPoint.X, e.Y - mouseDownPoint.Y );
				Point l = panel.Location;
				int x = l.X + d.X;
				int y = l.Y + d.Y;

				// Clamps so the panel never exposes space on any side: with form height 340 and
				// panel height 900, y stays between -560 and 0.
				if ( x > 0 )
				{
					x = 0;
				}
				if ( y > 0 )
				{
					y = 0;
				}

				// The panel is 240 wide, as is the form, so x always ends at 0 and only vertical
				// dragging has effect.
				if ( x + panel.Width < this.Size.Width )
				{
					x = this.Size.Width - panel.Width;
				}
				if ( y + panel.Height < this.Size.Height )
				{
					y = this.Size.Height - panel.Height;
				}

				panel.Location = new Point( x, y );
				panel.Refresh();
			}
		}

		private void panel_MouseUp( object sender, MouseEventArgs e )
		{
			mouseDownPoint = Point.Empty;
		}
		#endregion

		/// <summary>
		/// Moves the panel so the control's bottom edge sits 50 px above the form's middle. With
		/// height 340 and txtTitle at 480 with height 21: (170 - 50) - 501 = -381.
		/// </summary>
		private void ScrollOnFocus( object sender, System.EventArgs e )
		{
			Control item = (Control)sender;
			int y = ( this.Size.Height / 2 - 50 ) - ( item.Location.Y + item.Size.Height );

			// if not off screen
			if ( y > panel.Location.Y )
			{
				return;
			}


			// if off screen top
			if ( y + item.Location.Y < 0 )
			{
				// When the control is taller than the space above the middle, its top would scroll
				// out of view; the top is placed 2 px below the form's top instead. In the tree
				// case, -354 + 254 = -100 is below 0, so y becomes -252.
				y = -item.Location.Y + 2;
			}

			panel.Location = new Point( panel.Location.X, y );
			panel.Refresh();
		}
		#endregion
	}


	/// <summary>
	/// Fields start as empty strings, never null.
	/// </summary>
	[SerializableAttribute]
	public class Password
	{
		private string userName = string.Empty;
		private string passWord = string.Empty;
		private string url = string.Empty;
		private string notes = string.Empty;

		/// <summary>
		/// Each property reads and writes its field directly with no checks, so a null can be
		/// stored despite the empty start value.
		/// </summary>
		public string UserName
		{
			//Getter&Setter make the variables publlic, so that they can be read in other modules
			get
			{
				return userName;
			}
			set
			{
				userName = value;
			}
		}

		public string PassWord
		{
			//Getter&Setter make the variables publlic, so that they can be read in other modules
			get
			{
				return passWord;
			}
			set
			{
				passWord = value;
			}
		}

		public string Url
		{
			//Getter&Setter make the variables publlic, so that they can be read in other modules
			get
			{
				return url;
			}
			set
			{
				url = value;
			}
		}

		public string Notes
		{
			//Getter&Setter make the variables publlic, so that they can be read in other modules
			get
			{
				return notes;
			}
			set
			{
				notes = value;
			}
		}
	}

	/// <summary>
	/// These values must follow the order the images are added to the ImageList in the constructor.
	/// </summary>
	public class ImageIndex
	{
		/// <summary>
		/// Added first, at index 0 of the tree's image list.
		/// </summary>
		public const int FolderOpen = 0;
		public const int FolderClosed = 1;
		/// <summary>
		/// Used by password nodes and, until SetTreeNodeImage changes it, by folder nodes as well.
		/// </summary>
		public const int Password = 2;
	}
}
