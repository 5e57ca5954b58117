using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;


namespace MineRia.Protection.Licenses
{
	/// <summary>
	/// UI dialog class that displays email/password and login button 
	/// </summary>
	public class LoginDialog : System.Windows.Forms.Form
	{
		//Internal controls
		protected System.Windows.Forms.Label lPromt;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbEmail;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button bOk;
		private System.Windows.Forms.Button bCancel;
		private string vLogin;
		private string vPassword;
		private System.Windows.Forms.TextBox tbPassword;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Was this dialog cancelled ?
		/// </summary>
		private bool _Cancelled;

		/// <summary>
		/// Value returned in form after the form closing
		/// </summary>
		public string Email
		{
			get
			{
				return vLogin;
			}
			set
			{
				vLogin = value;
			}
		}

		/// <summary>
		/// Valuse returned in "Password" field
		/// </summary>
		public string Password
		{
			get
			{
				return vPassword;
			}
			set
			{
				vPassword = value;
			}
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public LoginDialog()
		{
			InitializeComponent();
			vLogin = "";
			vPassword="";
		}
		/// <summary>
		/// Should password field be shown in this dialog
		/// </summary>
		/// <param name="PasswordNeeded"></param>
		public LoginDialog(bool PasswordNeeded)
		{
			InitializeComponent();
			vLogin = "";
			vPassword="";
			tbPassword.Visible=label3.Visible=PasswordNeeded;
		}
		/// <summary>
		/// You can customize the labelj oprompt in this dialog
		/// </summary>
		/// <param name="LoginText"></param>
		/// <param name="PasswordNeeded"></param>
		public LoginDialog(string LoginText,bool PasswordNeeded)
		{
			InitializeComponent();
			vLogin = "";
			vPassword="";
			tbPassword.Visible=label3.Visible=PasswordNeeded;
			label2.Text=LoginText;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MineRia.Protection.Licenses.LoginDialog));
			this.lPromt = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.tbEmail = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.bOk = new System.Windows.Forms.Button();
			this.bCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lPromt
			// 
			this.lPromt.Dock = System.Windows.Forms.DockStyle.Top;
			this.lPromt.Location = new System.Drawing.Point(0, 0);
			this.lPromt.Name = "lPromt";
			this.lPromt.Size = new System.Drawing.Size(282, 32);
			this.lPromt.TabIndex = 0;
			this.lPromt.Text = "This program requires authorization. Enter your identity details to execute it.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(0, 34);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(35, 13);
			this.label2.TabIndex = 1;
			this.label2.Text = "Email:";
			// 
			// tbEmail
			// 
			this.tbEmail.Location = new System.Drawing.Point(56, 32);
			this.tbEmail.Name = "tbEmail";
			this.tbEmail.Size = new System.Drawing.Size(224, 20);
			this.tbEmail.TabIndex = 2;
			this.tbEmail.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbEmail_KeyUp);
			// 
			// tbPassword
			// 
			this.tbPassword.Location = new System.Drawing.Point(56, 56);
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.PasswordChar = '*';
			this.tbPassword.Size = new System.Drawing.Size(224, 20);
			this.tbPassword.TabIndex = 4;
			this.tbPassword.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbPassword_KeyUp);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(1, 58);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(56, 13);
			this.label3.TabIndex = 3;
			this.label3.Text = "Password:";
			// 
			// bOk
			// 
			this.bOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.bOk.Location = new System.Drawing.Point(5, 88);
			this.bOk.Name = "bOk";
			this.bOk.Size = new System.Drawing.Size(88, 24);
			this.bOk.TabIndex = 5;
			this.bOk.Text = "OK";
			// 
			// bCancel
			// 
			this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.bCancel.Location = new System.Drawing.Point(189, 88);
			this.bCancel.Name = "bCancel";
			this.bCancel.Size = new System.Drawing.Size(88, 24);
			this.bCancel.TabIndex = 6;
			this.bCancel.Text = "Cancel";
			this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
			// 
			// LoginDialog
			// 
			this.AcceptButton = this.bOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.bCancel;
			this.ClientSize = new System.Drawing.Size(282, 119);
			this.Controls.Add(this.bCancel);
			this.Controls.Add(this.bOk);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.tbEmail);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lPromt);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "LoginDialog";
			this.ShowInTaskbar = false;
			this.Text = "Login";
			this.Load += new System.EventHandler(this.LoginDialog_Load);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.LoginDialog_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Fills back up a given form upon closing
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LoginDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			vPassword=tbPassword.Text;
			vLogin=tbEmail.Text;
		}

		/// <summary>
		/// Pre-fills up a given form on loading
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void LoginDialog_Load(object sender, System.EventArgs e)
		{
			tbEmail.Text=vLogin;
			tbPassword.Text=vPassword;
			_Cancelled=false;
		}

		/// <summary>
		/// True if the dialog is cancelled
		/// </summary>
		public bool Cancelled
		{
			get
			{
				return _Cancelled;
			}
		}

		/// <summary>
		/// OnCancel
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void bCancel_Click(object sender, System.EventArgs e)
		{
			_Cancelled=true;
		}

		private void tbEmail_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			vLogin=tbEmail.Text;
		}

		private void tbPassword_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			vPassword=tbPassword.Text;
		}
	}

	/// <summary>
	/// Does nothing, left for backward compatibility only
	/// </summary>
	[Obsolete]
	public class WebLoginDialog : LoginDialog 
	{
		
	}


	/// <summary>
	/// A directed action alert control based on old WBAlert dialog that display own message using embedded browser
	/// There are several cases supported by this dialog:
	/// 1. If login and password arguments are set, the page gets pre-filled up with the login and password. The page should
	/// filter on GET requests.
	/// 2. If login and password are null, then the page will load up without password information.
	/// Given this dialog, you can customize the userworld for your needs.
	/// </summary>
	public class WebLoginDialogEx : WebLoginDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.WebBrowser wbPromt;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}



		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.wbPromt = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// lPromt
			// 
			this.lPromt.Visible = false;
			// 
			// wbPromt
			// 
			this.wbPromt.Dock = System.Windows.Forms.DockStyle.Top;
			this.wbPromt.Location = new System.Drawing.Point(0, 0);
			this.wbPromt.MinimumSize = new System.Drawing.Size(20, 20);
			this.wbPromt.Name = "wbPromt";
			this.wbPromt.ScriptErrorsSuppressed = true;
			this.wbPromt.ScrollBarsEnabled = false;
			this.wbPromt.Size = new System.Drawing.Size(282, 26);
			this.wbPromt.TabIndex = 7;
			// 
			// WebLoginDialogEx
			// 
			this.ClientSize = new System.Drawing.Size(282, 119);
			this.Controls.Add(this.wbPromt);
			this.Name = "WebLoginDialogEx";
			this.Controls.SetChildIndex(this.wbPromt, 0);
			this.Controls.SetChildIndex(this.lPromt, 0);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		/// <summary>
		/// Constructor that loads the prompt from the given URL
		/// </summary>
		/// <param name="promptURL"></param>
		/// <param name="promptHeight"></param>
		public WebLoginDialogEx(string promptURL,int promptHeight)
		{
			//initialize here, we will need to repair layout later
			InitializeComponent();
			this.wbPromt.Url = new Uri(promptURL);

			//repair layout
			int shift = promptHeight-32;
			this.wbPromt.Height = promptHeight;
			foreach(Control ct in this.Controls)
				ct.Top+=shift;
			this.Height+=shift;

		}
	}

}
