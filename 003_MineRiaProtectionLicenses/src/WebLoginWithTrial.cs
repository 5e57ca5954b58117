using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using MineRia.Protection.Licenses;

namespace MineRia.Protection.Licenses
{
	/// <summary>
	/// Extends login dialog with trial logic
	/// </summary>
	public class WebLoginWithTrial : LoginDialog
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

        Button bRunDemo;

        /// <summary>
        /// Cleans all the resources.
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.bRunDemo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // bRunDemo
            // 
            this.bRunDemo.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.bRunDemo.Location = new System.Drawing.Point(97, 88);
            this.bRunDemo.Name = "bRunDemo";
            this.bRunDemo.Size = new System.Drawing.Size(88, 24);
            this.bRunDemo.TabIndex = 7;
            this.bRunDemo.Text = "Run As Demo";
            this.bRunDemo.UseVisualStyleBackColor = true;
            this.bRunDemo.Click += new System.EventHandler(this.bRunDemo_Click);
            // 
            // WebLoginWithTrial
            // 
            this.ClientSize = new System.Drawing.Size(282, 119);
            this.Controls.Add(this.bRunDemo);
            this.Name = "WebLoginWithTrial";
            this.Load += new System.EventHandler(this.WebLoginWithTrial_Load);
            this.Controls.SetChildIndex(this.bRunDemo, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        /// <summary>
        /// The this() constructor returns standard loginDialog
        /// </summary>
		public WebLoginWithTrial():
            base() 
		{
			InitializeComponent();
		}

        /// <summary>
        /// A constructor that takes optional login
        /// </summary>
        /// <param name="EmailText"></param>
        /// <param name="ShowPassword"></param>
        public WebLoginWithTrial(string EmailText,bool ShowPassword):
            base(EmailText,ShowPassword)
        {
            InitializeComponent();
        }
        bool _RunAsDemo=false;

        private void WebLoginWithTrial_Load(object sender, System.EventArgs e)
        {
            //reset
            _RunAsDemo = false;
        }


        /// <summary>
        /// This property is set to true only if bRunDemo button was pressed
        /// </summary>
        public bool RunAsDemo
        {
            get
            {
                return _RunAsDemo;
            }
        }

        private void bRunDemo_Click(object sender, System.EventArgs e)
        {
            this._RunAsDemo = true;
        }
	}
}
