// Replacement for the maker's remote-control widget library (RemoteWidgets): the colours and the
// background bitmap of a panel.
using System.Drawing;

namespace RemoteWidgets
{
    public enum RemoteState { Normal, Selected }

    public class RemoteColors
    {
        private Brush selectedBackBrush = new SolidBrush(Color.FromArgb(40, 70, 120));

        public RemoteColors()
        {
            ForeBrush = Brushes.White;
            SelectedHiliteBrush = new SolidBrush(Color.SteelBlue);
        }

        public Brush ForeBrush { get; set; }

        public Brush SelectedHiliteBrush { get; private set; }

        public Bitmap BackgroundBitmap { get; private set; }

        public Size BackgroundBitmapSize { get; private set; }

        /// <summary>
        /// Keeps a copy of the bitmap scaled to the given size; an empty size keeps the old one.
        /// </summary>
        public void UseBitmapAsBackground(Bitmap bitmap, Size size)
        {
            if (size.Width <= 0 || size.Height <= 0)
                return;
            BackgroundBitmap = new Bitmap(bitmap, size);
            BackgroundBitmapSize = size;
        }

        public void GetStateColors(RemoteState state, out Brush back, out Brush fore)
        {
            if (state == RemoteState.Selected)
            {
                back = selectedBackBrush;
                fore = Brushes.White;
            }
            else
            {
                back = Brushes.Black;
                fore = ForeBrush;
            }
        }
    }
}
