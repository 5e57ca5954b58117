/*
 * Shows a fixed-size, read-only log in a rich text box, with Close and Copy buttons on a panel to
 * its right. The constructor loads the log either as RTF markup or as plain text, depending on the
 * caller's flag. Copy places the box's content on the clipboard in RTF form, whichever way it was
 * loaded. The window closes through the Close button, through Enter via AcceptButton, or, when
 * shown modally, through the button's OK result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;

namespace MineRia.Dialogs
{
    [PermissionSet ( SecurityAction.Demand, Name = "FullTrust" )]
    public class LogDialog : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.RichTextBox rtxtLog;
        private System.Windows.Forms.Button bCopy;
        private System.Windows.Forms.Button bClose;

        /// <summary>
        /// Rtf decides how Log is read. The Rtf property parses it as RTF markup and throws
        /// ArgumentException if it is not valid RTF, while Text shows it as it is.
        /// </summary>
        public LogDialog ( string Log, bool Rtf )
        {
            InitializeComponent ( );

            if ( Rtf )
            {
                rtxtLog.Rtf = Log;
            }
            else
            {
                rtxtLog.Text = Log;
            }
        }

        // Clean up any resources being used.
        protected override void Dispose ( bool disposing )
        {
            if ( disposing && ( components != null ) )
            {
                components.Dispose ( );
            }
            base.Dispose ( disposing );
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent ( )
        {
            this.panel1 = new System.Windows.Forms.Panel ( );
            this.panel2 = new System.Windows.Forms.Panel ( );
            this.rtxtLog = new System.Windows.Forms.RichTextBox ( );
            this.bClose = new System.Windows.Forms.Button ( );
            this.bCopy = new System.Windows.Forms.Button ( );
            this.panel1.SuspendLayout ( );
            this.panel2.SuspendLayout ( );
            this.SuspendLayout ( );
            // 
            // panel1
            // 
            this.panel1.Controls.Add ( this.bCopy );
            this.panel1.Controls.Add ( this.bClose );
            this.panel1.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel1.Location = new System.Drawing.Point ( 380, 0 );
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size ( 112, 273 );
            this.panel1.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.Controls.Add ( this.rtxtLog );
            // Fill takes whatever width panel1 leaves, 380 of the 492-pixel client width here.
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point ( 0, 0 );
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size ( 380, 273 );
            this.panel2.TabIndex = 1;
            // 
            // rtxtLog
            // 
            this.rtxtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtxtLog.Location = new System.Drawing.Point ( 0, 0 );
            this.rtxtLog.Name = "rtxtLog";
            // Read-only keeps the log from being edited while still allowing selection and the
            // Copy button.
            this.rtxtLog.ReadOnly = true;
            this.rtxtLog.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.rtxtLog.Size = new System.Drawing.Size ( 380, 273 );
            this.rtxtLog.TabIndex = 0;
            this.rtxtLog.Text = "";
            // 
            // bClose
            // 
            this.bClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.bClose.Location = new System.Drawing.Point ( 6, 3 );
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size ( 100, 25 );
            this.bClose.TabIndex = 0;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler ( this.bClose_Click );
            // 
            // bCopy
            // 
            this.bCopy.Location = new System.Drawing.Point ( 6, 34 );
            this.bCopy.Name = "bCopy";
            this.bCopy.Size = new System.Drawing.Size ( 100, 25 );
            this.bCopy.TabIndex = 1;
            this.bCopy.Text = "Copy";
            this.bCopy.UseVisualStyleBackColor = true;
            this.bCopy.Click += new System.EventHandler ( this.bCopy_Click );
            // 
            // LogDialog
            // 
            this.AcceptButton = this.bClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF ( 6F, 13F );
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size ( 492, 273 );
            // Docking runs in reverse order of adding, so panel1, added last, claims the right
            // edge first and panel2's Fill takes the remainder. In the opposite order the Fill
            // panel would take the whole area and lie partly under panel1.
            this.Controls.Add ( this.panel2 );
            this.Controls.Add ( this.panel1 );
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "LogDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Log";
            this.panel1.ResumeLayout ( false );
            this.panel2.ResumeLayout ( false );
            this.ResumeLayout ( false );

        }
        #endregion

        private void bClose_Click ( object sender, EventArgs e )
        {
            Close ( );
        }

        private void bCopy_Click ( object sender, EventArgs e )
        {
            // Only the RTF format is placed on the clipboard, with no separate plain-text entry.
            // RichTextBox.Rtf returns RTF even when the log was loaded as plain text. Clipboard
            // calls need an STA thread, which a Windows Forms UI thread normally is.
            Clipboard.SetData ( DataFormats.Rtf, rtxtLog.Rtf );
        }
    }
}
