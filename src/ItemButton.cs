using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using RemoteWidgets;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// One entry of the button line under a selected list item: a plain label, a button or a
    /// checkbox, chosen with Left and Right.
    /// </summary>
    class ItemButton
    {
        private static StringFormat buttonFormat;

        static ItemButton()
        {
            buttonFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            buttonFormat.Alignment = StringAlignment.Near;
            buttonFormat.LineAlignment = StringAlignment.Center;
        }

        private ItemButtonType type;
        private string text;
        private OptionSelected option;

        public ItemButton(string label)
            : this(ItemButtonType.Label, label, OptionSelected.None)
        {
        }

        public ItemButton(ItemButtonType type, string text, OptionSelected option)
        {
            this.type = type;
            this.text = text;
            this.option = option;
            State = ButtonState.Normal;
        }

        public ButtonState State { get; set; }

        /// <summary>
        /// Draws the buttons from left to right on the lower line of bounds; the one whose option
        /// is current is highlighted.
        /// </summary>
        public static void DrawButtonLine(Graphics g, Rectangle bounds, Font font, List<ItemButton> buttons, OptionSelected current, Brush fore, Brush selectedFore, Brush selectedBack)
        {
            int lineHeight = bounds.Height / 2;
            int x = bounds.Left + lineHeight;
            foreach (ItemButton button in buttons)
            {
                Rectangle area = new Rectangle(x, bounds.Top + lineHeight, bounds.Right - x, lineHeight);
                if (button.type == ItemButtonType.CheckBox)
                {
                    int box = lineHeight * 2 / 3;
                    ControlPaint.DrawCheckBox(g, new Rectangle(x, area.Top + (lineHeight - box) / 2, box, box), button.State | ButtonState.Flat);
                    area.X += lineHeight;
                    area.Width -= lineHeight;
                }
                bool highlighted = button.type != ItemButtonType.Label && button.option == current;
                if (highlighted)
                    RemoteControl.DrawSingleLine(button.text, g, font, area, selectedFore, selectedBack, buttonFormat);
                else
                    RemoteControl.DrawSingleLine(button.text, g, font, area, fore, buttonFormat);
                x = area.Left + (int)g.MeasureString(button.text, font).Width + lineHeight / 2;
            }
        }

        /// <summary>
        /// Right moves to the next button that is not a label, Left to the one before it, or back
        /// to the name from the first; true only when the choice moved.
        /// </summary>
        public static bool TryHandleButtonKey(RemoteKey key, List<ItemButton> buttons, ref OptionSelected current)
        {
            List<OptionSelected> options = new List<OptionSelected>();
            options.Add(OptionSelected.FileName);
            foreach (ItemButton button in buttons)
            {
                if (button.type != ItemButtonType.Label)
                    options.Add(button.option);
            }
            int index = options.IndexOf(current);
            if (key == RemoteKey.Right && index < options.Count - 1)
                index++;
            else if (key == RemoteKey.Left && index > 0)
                index--;
            else
                return false;
            current = options[index];
            return true;
        }
    }
}
