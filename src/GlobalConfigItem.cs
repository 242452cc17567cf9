/*
 * A fixed list entry that shows the global-configuration label centred in its bounds and raises
 * StartGlobalConfig when Enter reaches it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RemoteWidgets;
using PreferencesCrm;
using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
    class GlobalConfigItem : IFileListItem, IRemoteListItem
    {
        private IRemoteListSupport support;

        private static StringFormat pathFormat;

        static GlobalConfigItem()
        {
            pathFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            pathFormat.Alignment = StringAlignment.Center;
            pathFormat.LineAlignment = StringAlignment.Center;
        }

        public GlobalConfigItem(IRemoteListSupport support)
        {
            this.support = support;
        }

        public event EventHandler StartGlobalConfig;

        #region IFileListItem Members

        /// <summary>
        /// Returns an empty path, because this entry refers to no file or folder.
        /// </summary>
        public string FullPath
        {
            get { return String.Empty; }
        }

        #endregion

        #region IRemoteListItem Members


        public int RequiredLines(RemoteState state)
        {
            if (state == RemoteState.Normal)
                return 1;
            else
                return 2;
        }

        public void Paint(Graphics g, Rectangle bounds, RemoteState state, bool backgroundAlreadyFilled)
        {
            Brush backColor, foreColor;
            support.RemoteColors.GetStateColors(state, out backColor, out foreColor);

            if (!backgroundAlreadyFilled)
                g.FillRectangle(backColor, bounds);

            if (state != RemoteState.Normal)
            {
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
                // When highlighted, the label is drawn over the selected highlight brush inside a
                // raised border.
                RemoteControl.DrawSingleLine(Resources.Global_Configuration, g, support.Font, bounds, foreColor, support.RemoteColors.SelectedHiliteBrush, pathFormat);
            }
            else 
            {
                RemoteControl.DrawSingleLine(Resources.Global_Configuration, g, support.Font, bounds, foreColor, pathFormat);
            }
        }

        public void HandleKey(RemoteKeyArgs key)
        {
            // Enter raises the event directly, so a handler has to be attached; the key is left
            // unmarked as handled and no repaint is requested.
            if (!key.Handled && key.Key == RemoteKey.Enter)
                StartGlobalConfig(this, EventArgs.Empty);
        }

        #endregion
    }
}
