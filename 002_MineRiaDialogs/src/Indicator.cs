/*
 * Shows a small modal progress window with a percentage label, a bar and a Cancel button. A worker
 * drives it through Progress, SetText and CloseDialog, which move onto the UI thread with Invoke
 * when called from another thread. The worker polls Cancelled, which the Cancel button and any
 * close attempt set. FormClosing vetoes every close unless closeOnCancel is true, and CloseDialog
 * raises that flag around its own Close so it can always shut the window. Inited is true only
 * between Shown and FormClosed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MineRia.Dialogs
{
    [PermissionSet ( SecurityAction.Demand, Name = "FullTrust" ) ]
    public class Indicator : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label progressText;
        private System.Windows.Forms.ProgressBar progressDiagram;
        private System.Windows.Forms.Button bCancel;

        private System.ComponentModel.Container components = null;

        protected delegate void CloseDialogDelegate ( DialogResult Result );
        protected delegate void SetProgressDelegate ( int newValue );
        protected delegate int GetProgressDelegate ( );
        protected delegate void SetTextDelegate ( string newValue );

        private bool vCancelled;
        private string progressFormat;
        protected bool closeOnCancel = false;
        protected bool _Inited = false;

        public Indicator()
		{
			InitializeComponent();
            this.vCancelled = false;
            // The designer text "{0}% completed" becomes the format string for every later update,
            // so the label starts as "0% completed".
            this.progressFormat = this.progressText.Text;
            this.progressText.Text = string.Format ( progressFormat, 0 );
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
            this.progressText = new System.Windows.Forms.Label();
            this.progressDiagram = new System.Windows.Forms.ProgressBar();
            this.bCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressText
            // 
            this.progressText.AutoSize = true;
            this.progressText.Location = new System.Drawing.Point ( 0, 8 );
            this.progressText.Name = "progressText";
            this.progressText.Size = new System.Drawing.Size ( 81, 13 );
            this.progressText.TabIndex = 0;
            this.progressText.Text = "{0}% completed";
            // 
            // progressDiagram
            // 
            this.progressDiagram.Location = new System.Drawing.Point ( 4, 24 );
            this.progressDiagram.Name = "progressDiagram";
            this.progressDiagram.Size = new System.Drawing.Size ( 204, 16 );
            this.progressDiagram.TabIndex = 1;
            // 
            // bCancel
            // 
            this.bCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bCancel.Location = new System.Drawing.Point ( 53, 48 );
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size ( 104, 24 );
            this.bCancel.TabIndex = 2;
            this.bCancel.Text = "Cancel";
            this.bCancel.Click += new System.EventHandler ( this.bCancel_Click );
            // 
            // Indicator
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size ( 5, 13 );
            this.ClientSize = new System.Drawing.Size ( 210, 79 );
            this.Controls.Add ( this.bCancel );
            this.Controls.Add ( this.progressDiagram );
            this.Controls.Add ( this.progressText );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Indicator";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Tag = "";
            this.Text = "Operation is in progress...";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler ( this.Indicator_FormClosed );
            this.Shown += new System.EventHandler ( this.Indicator_Shown );
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler ( this.Indicator_FormClosing );
            this.ResumeLayout ( false );
            this.PerformLayout ( );

        }
		#endregion

        /// <summary>
        /// With closeOnCancel false only the flag is set; the button's DialogResult still starts a
        /// close on a modal form, but FormClosing vetoes it.
        /// </summary>
        private void bCancel_Click(object sender, System.EventArgs e)
        {
            this.vCancelled = true;

            if ( closeOnCancel ) Close ( );
        }

        public bool Cancelled
        {
            set 
            { 
                this.vCancelled = value;
            }
            get
            {
                return this.vCancelled;
            }

        }

        public void SetProgress ( int newValue )
        {
            // Clamped to 0..100, the bar's default range, because setting Value outside
            // Minimum..Maximum throws: 150 becomes 100 and -5 becomes 0.
            int val = ( newValue > 100 ) ? 100 : newValue;
            val = ( val < 0 ) ? 0 : val;

            // An unchanged value skips the redraw; Update repaints at once instead of waiting for
            // the next paint message.
            if ( this.progressDiagram.Value != val)
            {
                this.progressDiagram.Value = val;

                this.progressText.Text = string.Format ( this.progressFormat, val );
                this.Update ( );
            }
        }

        protected int GetProgress ( )
        {
            return this.progressDiagram.Value;
        }

        public void CloseDialog ( DialogResult Result )
        {
            if ( this.InvokeRequired )
            {
                CloseDialogDelegate del = new CloseDialogDelegate ( CloseDialog );
                this.Invoke ( del, new object [] {Result} );
                return;
            }

            // closeOnCancel is raised before DialogResult is set, since setting it on a modal form
            // can already start the close (Mono does so, and clears the result if FormClosing
            // vetoes it), and restored after Close. FormClosing sets the cancelled flag, so it is
            // rewritten afterwards: false for OK, true for any other result.
            bool old = closeOnCancel;
            closeOnCancel = true;
            this.DialogResult = Result;
            Close ( );
            closeOnCancel = old;
            this.vCancelled = ( Result == DialogResult.OK ) ? false : true;
        }

        public int Progress
        {
            set
            {
                if ( this.InvokeRequired )
                {
                    SetProgressDelegate del = new SetProgressDelegate ( SetProgress );
                    this.Invoke ( del, new object [] {value} );
                    return;
                }

                SetProgress ( value );
             }
            get
            {
                if ( this.InvokeRequired )
                {
                    // Invoke returns the delegate's result boxed as object, hence the unboxing
                    // cast.
                    return (int) this.Invoke ( new GetProgressDelegate ( GetProgress ) );
                }
                else
                    return GetProgress ( );
            }
        }

        private void Indicator_FormClosing ( object sender, FormClosingEventArgs e )
        {
            // Every close counts as a cancel, including the title-bar button and the Cancel
            // button's DialogResult.
            this.vCancelled = true;
            e.Cancel = !this.closeOnCancel;
        }

        public bool CloseOnCancel
        {
            set
            {
                this.closeOnCancel = value;
            }
            get
            {
                return this.closeOnCancel;
            }
        }

        public bool Inited
        {
            get
            {
                return _Inited;
            }
        }

        private void Indicator_Shown ( object sender, EventArgs e )
        {
            _Inited = true;
        }

        private void Indicator_FormClosed ( object sender, FormClosedEventArgs e )
        {
            _Inited = false;
        }

        public void SetText ( string newValue )
        {
            if ( this.InvokeRequired )
            {
                SetTextDelegate del = new SetTextDelegate ( SetText );
                this.Invoke ( del, new object [] {newValue} );
                return;
            }

            // Sets the window caption, not the progress label.
            this.Text = newValue;
        }
	}
}
