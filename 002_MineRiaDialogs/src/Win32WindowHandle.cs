/*
 * Wraps a raw window handle as an IWin32Window, for example as an owner for ShowDialog; Handle
 * returns it unchanged, never checked or released.
 */
using System;
using System.Windows.Forms;
using System.Security.Permissions;

namespace MineRia.Dialogs
{
    [PermissionSet ( SecurityAction.Demand, Name = "FullTrust" )]
    public class Win32WindowHandle : IWin32Window
    {
        private IntPtr _handle;
        public Win32WindowHandle ( IntPtr handle )
        {
            _handle = handle;
        }

        #region IWin32Window Members
        public IntPtr Handle
        {
            get { return _handle; }
        }
        #endregion
    }
}
