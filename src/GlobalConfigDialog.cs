/*
 * Builds the rows of the global settings dialog and writes them to disk when the dialog closes.
 * Initialize sets the title and makes one SettingRow per setting. Each row's getter and setter
 * lambdas read and write GlobalConfig or its SubtitleConfig directly, so every Left or Right press
 * changes the value in memory at once. SaveSettings runs when the base dialog handles Back, and it
 * only persists what was already changed; there is no undo.
 */
using System.Collections.Generic;
using System.Text;

using RemoteWidgets;
using PreferencesCrm;
using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// The global settings of number or yes/no type, one row each.
    /// </summary>
    class GlobalConfigDialog : SettingsDialog
    {
        /// <summary>
        /// Left and Right cycle through these code pages in this order. A saved code page that is
        /// not in this array is shown as its bare number until a key press picks a listed one.
        /// </summary>
        private static readonly int[] codePages = { 65001, 1252, 1250, 1251, 28591, 28605, 437, 850 };

        public void Initialize()
        {
            Text = Resources.Global_Configuration;
            // The two subtitle lambdas capture this one object rather than reading
            // GlobalConfig.SubtitleConfig again on each call.
            SubtitleConfig subtitles = GlobalConfig.SubtitleConfig;
            string[] codePageNames = new string[codePages.Length];
            // Each label is the number plus the encoding's web name. Encoding.GetEncoding throws
            // for a code page the platform cannot supply, so every entry here must be available or
            // Initialize fails.
            for (int i = 0; i < codePages.Length; i++)
                codePageNames[i] = codePages[i] + " " + Encoding.GetEncoding(codePages[i]).WebName;

            List<IRemoteListItem> rows = new List<IRemoteListItem>();
            // Numeric rows take minimum, maximum and step, and the new value is clamped rather
            // than snapped to the step. For example, a saved left padding of 6 becomes 10 on
            // Right.
            rows.Add(new SettingRow(this, Resources.File_List_Rows, 4, 40, 1, () => GlobalConfig.FileListRows, v => GlobalConfig.FileListRows = v));
            rows.Add(new SettingRow(this, Resources.Padding_Left, 0, 400, 4, () => GlobalConfig.PaddingLeft, v => GlobalConfig.PaddingLeft = v));
            rows.Add(new SettingRow(this, Resources.Padding_Top, 0, 400, 4, () => GlobalConfig.PaddingTop, v => GlobalConfig.PaddingTop = v));
            rows.Add(new SettingRow(this, Resources.Padding_Right, 0, 400, 4, () => GlobalConfig.PaddingRight, v => GlobalConfig.PaddingRight = v));
            rows.Add(new SettingRow(this, Resources.Padding_Bottom, 0, 400, 4, () => GlobalConfig.PaddingBottom, v => GlobalConfig.PaddingBottom = v));
            rows.Add(new SettingRow(this, Resources.TV_Cropping_Top, 0, 200, 2, () => GlobalConfig.TvCropTop, v => GlobalConfig.TvCropTop = v));
            // At 16384, Right stays at 16384 because SettingRow clamps to the maximum.
            rows.Add(new SettingRow(this, Resources.DVD_Buffer_Size, 256, 16384, 256, () => GlobalConfig.DvdBufferSize, v => GlobalConfig.DvdBufferSize = v));
            // A yes/no row is a two-choice list that maps the bool to 0 and 1. Because choices
            // wrap, both Left and Right toggle it.
            rows.Add(new SettingRow(this, Resources.Show_Subtitles, new int[] { 0, 1 }, new string[] { Resources.No, Resources.Yes }, () => subtitles.AutoShow ? 1 : 0, v => subtitles.AutoShow = v == 1));
            rows.Add(new SettingRow(this, Resources.Subtitle_Code_Page, codePages, codePageNames, () => subtitles.CodePage, v => subtitles.CodePage = v));
            rows.Add(new SettingRow(this, Resources.Subtitle_Height_Percent, 1, 30, 1, () => subtitles.HeightPercent, v => subtitles.HeightPercent = v));
            rows.Add(new SettingRow(this, Resources.Subtitle_Position_Percent, 0, 90, 1, () => subtitles.Position, v => subtitles.Position = v));
            SetItems(rows);
            SelectedIndex = 0;
        }

        protected override void SaveSettings()
        {
            // Writes all of GlobalConfig, including settings that have no row here.
            GlobalConfig.Save();
        }
    }
}
