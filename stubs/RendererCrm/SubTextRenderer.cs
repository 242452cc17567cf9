// Plain stand-in for the maker's video renderer (RendererCrm), which is not rebuilt here: draws
// the text subtitle due at the played time over the player panel.
using System;
using System.Collections.Generic;
using System.Drawing;
using SourcesCrm;

namespace RendererCrm
{
    public class SubTextRenderer
    {
        private List<Subtitle> subtitles;

        public SubTextRenderer(List<Subtitle> subtitles)
        {
            this.subtitles = subtitles;
        }

        /// <summary>Family and style; the size comes from SubtitlePercentHeight.</summary>
        public Font FontTemplate { get; set; }

        /// <summary>Line height in percent of the panel's height.</summary>
        public int SubtitlePercentHeight { get; set; }

        public Color TextColor { get; set; }

        /// <summary>Distance of the text's foot from the bottom, in percent of the height.</summary>
        public int Position { get; set; }

        /// <summary>The text shown at the given time, or null.</summary>
        public string TextAt(TimeSpan time)
        {
            foreach (Subtitle subtitle in subtitles)
            {
                if (subtitle.Start <= time && time < subtitle.End)
                    return subtitle.Text;
            }
            return null;
        }

        internal void Paint(Graphics g, Rectangle bounds, TimeSpan time)
        {
            string text = TextAt(time);
            if (text == null)
                return;
            float size = Math.Max(bounds.Height * SubtitlePercentHeight / 100f, 6f);
            using (Font font = new Font(FontTemplate.FontFamily, size, FontTemplate.Style, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(TextColor))
            {
                StringFormat format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Far };
                float bottom = bounds.Bottom - bounds.Height * Position / 100f;
                g.DrawString(text, font, brush, new RectangleF(bounds.Left, bounds.Top, bounds.Width, bottom - bounds.Top), format);
            }
        }
    }
}
