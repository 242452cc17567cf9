/*
 * A list row that shows a setting's name on the left and its value on the right, and changes the
 * value on Left or Right. It keeps no copy of the value: each read goes through getValue and each
 * change through setValue, so repainting always shows what the owner holds. A null choices array
 * selects numeric mode. The list constructor leaves the range fields at 0, and the range
 * constructor leaves choices null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using RemoteWidgets;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// One row of a settings dialog: a name and its value, changed with Left and Right. The value
    /// is either one of a list of choices, which wraps around, or a number kept in its range.
    /// </summary>
    class SettingRow : IRemoteListItem
    {
        /// <summary>
        /// Both formats are drawn into the same text bounds, so the name and the value share one
        /// line, with the name at the near edge and the value at the far edge.
        /// </summary>
        private static StringFormat nameFormat;
        private static StringFormat valueFormat;

        static SettingRow()
        {
            nameFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            valueFormat = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip);
            nameFormat.Alignment = StringAlignment.Near;
            nameFormat.LineAlignment = StringAlignment.Center;
            valueFormat.Alignment = StringAlignment.Far;
            valueFormat.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// Supplies the font and the colors for each row state used in Paint.
        /// </summary>
        private IRemoteListSupport support;
        private string name;
        /// <summary>
        /// This array is parallel to choiceNames by index, so choiceNames must be at least as long
        /// as choices.
        /// </summary>
        private int[] choices;
        private string[] choiceNames;
        private int minimum;
        private int maximum;
        private int step;
        private Func<int> getValue;
        private Action<int> setValue;

        public SettingRow(IRemoteListSupport support, string name, int[] choices, string[] choiceNames, Func<int> getValue, Action<int> setValue)
        {
            this.support = support;
            this.name = name;
            this.choices = choices;
            this.choiceNames = choiceNames;
            this.getValue = getValue;
            this.setValue = setValue;
        }

        public SettingRow(IRemoteListSupport support, string name, int minimum, int maximum, int step, Func<int> getValue, Action<int> setValue)
            : this(support, name, null, null, getValue, setValue)
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.step = step;
        }

        public string ValueText
        {
            get
            {
                // A value that is not among the choices gives -1, and the raw number is shown
                // instead of a name.
                int index = choices == null ? -1 : Array.IndexOf(choices, getValue());
                return index == -1 ? getValue().ToString() : choiceNames[index];
            }
        }

        public int RequiredLines(RemoteState state)
        {
            return 1;
        }

        public void Paint(Graphics g, Rectangle bounds, RemoteState state, bool backgroundAlreadyFilled)
        {
            Brush backColor, foreColor;
            support.RemoteColors.GetStateColors(state, out backColor, out foreColor);
            // The background is filled when the caller has not filled it, or when the row is not
            // in the Normal state, so the state's color shows over the shared background.
            if (!backgroundAlreadyFilled || state != RemoteState.Normal)
                g.FillRectangle(backColor, bounds);
            if (state != RemoteState.Normal)
                ControlPaint.DrawBorder3D(g, bounds, Border3DStyle.RaisedInner);
            // Insets the text by half the row height at each side. A 40-pixel row leaves 20 pixels
            // on the left and 20 on the right.
            Rectangle textBounds = Rectangle.Inflate(bounds, -bounds.Height / 2, 0);
            RemoteControl.DrawSingleLine(name, g, support.Font, textBounds, foreColor, nameFormat);
            RemoteControl.DrawSingleLine(ValueText, g, support.Font, textBounds, foreColor, valueFormat);
        }

        public void HandleKey(RemoteKeyArgs keyArgs)
        {
            // Other keys, and keys already handled, are left untouched for the caller.
            if (keyArgs.Handled || (keyArgs.Key != RemoteKey.Left && keyArgs.Key != RemoteKey.Right))
                return;
            int direction = keyArgs.Key == RemoteKey.Right ? 1 : -1;
            if (choices != null)
            {
                // An empty choice list changes nothing, but the key is still marked handled and a
                // repaint is still requested.
                if (choices.Length != 0)
                {
                    // If the current value is not in the list, IndexOf gives -1. Right then lands
                    // on index 0. Left gives -2, which wraps to Length - 2; with the 8 code pages
                    // that is index 6.
                    int index = Array.IndexOf(choices, getValue()) + direction;
                    // Length is added before the modulo because C# % keeps the sign of the
                    // dividend. Going Left from index 0 gives -1, and (-1 + 8) % 8 = 7, the last
                    // choice.
                    setValue(choices[(index + choices.Length) % choices.Length]);
                }
            }
            else
            {
                // The new value is clamped to the range. For example, 400 + 4 stays 400, and 256 -
                // 256 with a minimum of 256 stays 256.
                setValue(Math.Max(minimum, Math.Min(maximum, getValue() + direction * step)));
            }
            keyArgs.InvalidateRequired = true;
            keyArgs.Handled = true;
        }
    }
}
