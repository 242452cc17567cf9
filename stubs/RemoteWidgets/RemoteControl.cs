// Replacement for the maker's remote-control widget library (RemoteWidgets): the base of every
// panel that takes remote keys.
using System.Drawing;
using System.Windows.Forms;

namespace RemoteWidgets
{
    public class RemoteControl : UserControl
    {
        public RemoteControl()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
            RemoteColors = new RemoteColors();
        }

        public RemoteColors RemoteColors { get; set; }

        public event RemoteKeyPressed RemoteKeyPressed;

        public virtual void HandleKey(RemoteKeyArgs keyArgs)
        {
        }

        protected void OnRemoteKeyPressed(RemoteKeyArgs keyArgs)
        {
            RemoteKeyPressed handler = RemoteKeyPressed;
            if (handler != null)
                handler(this, keyArgs);
        }

        public static void DrawSingleLine(string text, Graphics g, Font font, Rectangle bounds, Brush fore, StringFormat format)
        {
            g.DrawString(text, font, fore, bounds, format);
        }

        /// <summary>
        /// Fills the area the text takes inside bounds, placed as the format aligns it, then draws
        /// the text on it.
        /// </summary>
        public static void DrawSingleLine(string text, Graphics g, Font font, Rectangle bounds, Brush fore, Brush back, StringFormat format)
        {
            SizeF size = g.MeasureString(text, font, bounds.Width, format);
            float x = Align(format.Alignment, bounds.Left, bounds.Width, size.Width);
            float y = Align(format.LineAlignment, bounds.Top, bounds.Height, size.Height);
            g.FillRectangle(back, x, y, size.Width, size.Height);
            g.DrawString(text, font, fore, bounds, format);
        }

        private static float Align(StringAlignment alignment, float start, float room, float length)
        {
            switch (alignment)
            {
                case StringAlignment.Center:
                    return start + (room - length) / 2;
                case StringAlignment.Far:
                    return start + room - length;
                default:
                    return start;
            }
        }
    }
}
