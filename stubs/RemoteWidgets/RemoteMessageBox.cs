// Replacement for the maker's remote-control widget library (RemoteWidgets): a modal message box
// answered with remote keys.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteWidgets
{
    public enum RemoteMessageBoxType { YesNo, Error }

    public class RemoteMessageBox : Form
    {
        private RemoteMessageBoxType type;
        private string message;
        private bool yesChosen;

        /// <summary>
        /// The box takes the middle of the given bounds, its message wrapped; a Yes/No box starts on No.
        /// </summary>
        public RemoteMessageBox(Rectangle bounds, Font font, RemoteMessageBoxType type, string caption, string text)
        {
            this.type = type;
            this.message = text;
            Text = caption;
            Font = font;
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            BackColor = Color.FromArgb(30, 30, 40);
            DoubleBuffered = true;
            // Tall enough for the caption line, the wrapped message, the answer line and a margin.
            int line = font.Height, width = bounds.Width * 2 / 3, height;
            using (Graphics g = CreateGraphics())
                height = (int)Math.Ceiling(g.MeasureString(text, font, width - 2 * line).Height) + 3 * line;
            height = Math.Min(bounds.Height, Math.Max(bounds.Height / 3, height));
            Bounds = new Rectangle(bounds.Left + bounds.Width / 6, bounds.Top + (bounds.Height - height) / 2, width, height);
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            switch (new RemoteKeyArgs(keyData, ModifierKeys).Key)
            {
                case RemoteKey.Left:
                    yesChosen = true;
                    Invalidate();
                    break;
                case RemoteKey.Right:
                    yesChosen = false;
                    Invalidate();
                    break;
                case RemoteKey.Enter:
                    if (type == RemoteMessageBoxType.YesNo)
                        DialogResult = yesChosen ? DialogResult.Yes : DialogResult.No;
                    else
                        DialogResult = DialogResult.OK;
                    break;
                case RemoteKey.Back:
                case RemoteKey.Escape:
                    DialogResult = type == RemoteMessageBoxType.YesNo ? DialogResult.No : DialogResult.OK;
                    break;
            }
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle area = ClientRectangle;
            int line = Font.Height;
            ControlPaint.DrawBorder3D(g, area, Border3DStyle.Raised);
            StringFormat center = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
            g.DrawString(Text, Font, Brushes.LightGray, new Rectangle(0, 0, area.Width, line), center);
            g.DrawString(message, Font, Brushes.White, new Rectangle(line, line, area.Width - 2 * line, area.Height - 3 * line), center);
            Rectangle buttonLine = new Rectangle(0, area.Height - 2 * line, area.Width, line);
            if (type == RemoteMessageBoxType.YesNo)
            {
                Rectangle yes = new Rectangle(area.Width / 4 - 2 * line, buttonLine.Top, 4 * line, line);
                Rectangle no = new Rectangle(area.Width * 3 / 4 - 2 * line, buttonLine.Top, 4 * line, line);
                g.FillRectangle(Brushes.SteelBlue, yesChosen ? yes : no);
                g.DrawString("Yes", Font, Brushes.White, yes, center);
                g.DrawString("No", Font, Brushes.White, no, center);
            }
            else
            {
                g.DrawString("OK", Font, Brushes.White, buttonLine, center);
            }
        }
    }
}
