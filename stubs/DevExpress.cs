// Stand-in for the docking and message-box controls (DevExpress.XtraEditors,
// DevExpress.XtraBars.Docking) and their composite-UI workspace (CABDevExpress). The message box
// hands on to Windows Forms' own MessageBox; the dock manager workspace shows each smart part in
// a floating window.
using System;
using System.Drawing;
using System.Windows.Forms;
using CABDevExpress.SmartPartInfos;
using DevExpress.XtraBars.Docking;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return MessageBox.Show(text, caption, buttons, icon, defaultButton);
        }
    }
}

namespace DevExpress.XtraBars.Docking
{
    public enum DockingStyle
    {
        Float
    }
}

namespace CABDevExpress.SmartPartInfos
{
    public class DockManagerSmartPartInfo : ISmartPartInfo
    {
        public string Title { get; set; }

        public DockingStyle Dock { get; set; }

        public Size FloatSize { get; set; }

        public Point FloatLocation { get; set; }
    }
}

namespace CABDevExpress.Workspaces
{
    /// <summary>
    /// Shows each smart part in a floating window laid out from the DockManagerSmartPartInfo the
    /// smart part gives; closing the window raises SmartPartClosing for that smart part first.
    /// </summary>
    public class DockManagerWorkspace : IWorkspace
    {
        public event EventHandler<WorkspaceCancelEventArgs> SmartPartClosing;

        public void Show(object smartPart)
        {
            var info = (DockManagerSmartPartInfo)((ISmartPartInfoProvider)smartPart).GetSmartPartInfo(typeof(DockManagerSmartPartInfo));
            var control = (Control)smartPart;
            control.Dock = DockStyle.Fill;
            var window = new Form
            {
                Text = info.Title,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                StartPosition = FormStartPosition.Manual,
                Size = info.FloatSize,
                Location = info.FloatLocation
            };
            window.Controls.Add(control);
            window.FormClosing += (sender, e) =>
            {
                var args = new WorkspaceCancelEventArgs(smartPart);
                if (SmartPartClosing != null)
                    SmartPartClosing(this, args);
                e.Cancel = args.Cancel;
            };
            window.Show();
        }
    }
}
