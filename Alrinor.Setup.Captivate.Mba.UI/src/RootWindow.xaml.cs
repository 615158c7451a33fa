/*
 * Main installer window that can also act as a Windows Forms owner window through its native
 * handle; pressing the left button anywhere on it drags the window.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;

namespace Alrinor.Setup.Captivate.Mba.UI;

public partial class RootWindow : Window, System.Windows.Forms.IWin32Window, IComponentConnector
{
    public IntPtr Handle
    {
        get
        {
            // The handle is zero until the native window has been created.
            return new WindowInteropHelper(this).Handle;
        }
    }

    public RootWindow()
    {
        InitializeComponent();
        Title = "Alrinor Captivate - Install Wizard";
        MouseDown += delegate(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        };
    }
}
