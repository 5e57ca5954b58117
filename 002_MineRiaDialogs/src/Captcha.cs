/*
 * Shows a captcha image above a text box, with OK and Cancel buttons that Enter and Escape press
 * through AcceptButton and CancelButton. Only the OK click copies the typed text into the field
 * read back through CaptchaText. After Cancel that property still returns the value the
 * constructor set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;

namespace MineRia.Dialogs
{
    [PermissionSet ( SecurityAction.Demand, Name = "FullTrust" ) ]
    public class Captcha : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox capchaPicture;
        private System.Windows.Forms.Button bOK;
        private System.Windows.Forms.Button bCancel;

        private System.ComponentModel.Container components = null;
        private System.Windows.Forms.TextBox capchaText;

        private string vCapcha;

        public Captcha(Image picture)
        {
            InitializeComponent();

            // The caller's Image object is shown centred, without scaling, in a fixed 376 by 149
            // box.
            this.capchaPicture.Image = picture;

            this.vCapcha = "";
        }

		// Clean up any resources being used.
        protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
            this.capchaPicture = new System.Windows.Forms.PictureBox();
            this.capchaText = new System.Windows.Forms.TextBox();
            this.bOK = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // capchaPicture
            // 
            this.capchaPicture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.capchaPicture.Location = new System.Drawing.Point ( 0, 0 );
            this.capchaPicture.Name = "capchaPicture";
            this.capchaPicture.Size = new System.Drawing.Size ( 376, 149 );
            this.capchaPicture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.capchaPicture.TabIndex = 0;
            this.capchaPicture.TabStop = false;
            // 
            // capchaText
            // 
            this.capchaText.Location = new System.Drawing.Point ( 0, 152 );
            this.capchaText.Name = "capchaText";
            this.capchaText.Size = new System.Drawing.Size ( 376, 20 );
            this.capchaText.TabIndex = 1;
            this.capchaText.Text = "";
            // 
            // bOK
            // 
            this.bOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bOK.Location = new System.Drawing.Point ( 384, 8 );
            this.bOK.Name = "bOK";
            this.bOK.Size = new System.Drawing.Size ( 96, 24 );
            this.bOK.TabIndex = 2;
            this.bOK.Text = "OK";
            this.bOK.Click += new System.EventHandler ( this.bOK_Click );
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point ( 384, 40 );
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size ( 96, 24 );
            this.bCancel.TabIndex = 3;
            this.bCancel.Text = "Cancel";
            // 
            // Captcha
            // 
            this.AcceptButton = this.bOK;
            this.AutoScaleBaseSize = new System.Drawing.Size ( 5, 13 );
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size ( 488, 173 );
            this.Controls.Add ( this.bCancel );
            this.Controls.Add ( this.bOK );
            this.Controls.Add ( this.capchaText );
            this.Controls.Add ( this.capchaPicture );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Captcha";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Enter text on the picture, please.";
            this.ResumeLayout ( false );

        }
		#endregion

        private static readonly ResourceManager rm = new ResourceManager ( "MineRia.Dialogs.Strings", Assembly.GetExecutingAssembly ( ) );

        private void bOK_Click(object sender, System.EventArgs e)
        {
            // Runs on a mouse click and on Enter, since AcceptButton performs this button's click.
            this.vCapcha = this.capchaText.Text;
        }

        public string CaptchaText
        {
            get 
            { 
                return this.vCapcha;
            }
        }
	}
}
