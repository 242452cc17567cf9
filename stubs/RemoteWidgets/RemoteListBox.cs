// Replacement for the maker's remote-control widget library (RemoteWidgets): a list of items
// under a title line, moved through with Up and Down.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RemoteWidgets
{
    public class RemoteListBox : RemoteControl
    {
        private static readonly StringFormat titleFormat = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisPath,
        };

        private List<IRemoteListItem> items = new List<IRemoteListItem>();
        private int selectedIndex = -1;
        private int firstVisibleIndex;

        public IList<IRemoteListItem> Items
        {
            get { return items.AsReadOnly(); }
        }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                Invalidate();
            }
        }

        public IRemoteListItem SelectedItem
        {
            get { return selectedIndex == -1 ? null : items[selectedIndex]; }
        }

        public void SetItems(List<IRemoteListItem> newItems)
        {
            items = new List<IRemoteListItem>(newItems);
            selectedIndex = -1;
            firstVisibleIndex = 0;
            Invalidate();
        }

        /// <summary>
        /// Up and Down move the selection; every other key goes to the selected item.
        /// </summary>
        public override void HandleKey(RemoteKeyArgs keyArgs)
        {
            if (keyArgs.Handled)
                return;
            switch (keyArgs.Key)
            {
                case RemoteKey.Up:
                    if (selectedIndex > 0)
                        SelectedIndex = selectedIndex - 1;
                    keyArgs.Handled = true;
                    break;
                case RemoteKey.Down:
                    if (selectedIndex < items.Count - 1)
                        SelectedIndex = selectedIndex + 1;
                    keyArgs.Handled = true;
                    break;
                default:
                    if (SelectedItem != null)
                        SelectedItem.HandleKey(keyArgs);
                    break;
            }
            if (keyArgs.InvalidateRequired)
                Invalidate();
        }

        /// <summary>
        /// The first visible item moves so that the selected one fits below the title line.
        /// </summary>
        public int FirstVisibleIndex
        {
            get
            {
                int lineHeight = Font.Height;
                int availableLines = ClientSize.Height / lineHeight - 1;
                if (selectedIndex < firstVisibleIndex)
                    firstVisibleIndex = System.Math.Max(selectedIndex, 0);
                while (firstVisibleIndex < selectedIndex && LinesBetween(firstVisibleIndex, selectedIndex) > availableLines)
                    firstVisibleIndex++;
                return firstVisibleIndex;
            }
        }

        private int LinesBetween(int first, int last)
        {
            int lines = 0;
            for (int i = first; i <= last; i++)
                lines += items[i].RequiredLines(StateOf(i));
            return lines;
        }

        private RemoteState StateOf(int index)
        {
            return index == selectedIndex ? RemoteState.Selected : RemoteState.Normal;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            if (RemoteColors.BackgroundBitmap != null)
                g.DrawImage(RemoteColors.BackgroundBitmap, 0, 0);
            else
                g.Clear(BackColor);
            int lineHeight = Font.Height;
            DrawSingleLine(Text, g, Font, new Rectangle(0, 0, ClientSize.Width, lineHeight), RemoteColors.ForeBrush, titleFormat);
            int y = lineHeight;
            for (int i = FirstVisibleIndex; i < items.Count && y < ClientSize.Height; i++)
            {
                RemoteState state = StateOf(i);
                int height = items[i].RequiredLines(state) * lineHeight;
                items[i].Paint(g, new Rectangle(0, y, ClientSize.Width, height), state, true);
                y += height;
            }
        }
    }
}
