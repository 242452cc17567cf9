/*
 * Builds the settings rows for one track of a movie and saves the movie when the dialog closes.
 * Rows are added only for what the track offers: audio and subtitle choices when their id arrays
 * exist, and an angle row when AngleCount is positive. Top cropping is always present. Each row's
 * lambdas edit the TrackConfig in place. Initialize stores the movie that SaveSettings saves, so
 * it must run before Back closes the dialog.
 */
using System.Collections.Generic;

using RemoteWidgets;
using PreferencesCrm;
using CmPlayerTenFoot.Properties;

namespace CmPlayerTenFoot
{
    /// <summary>
    /// The settings of one track: audio, subtitles, angle and top cropping.
    /// </summary>
    class TrackDialog : SettingsDialog
    {
        private MovieConfig movie;

        public void Initialize(MovieConfig movie, int trackIndex)
        {
            this.movie = movie;
            TrackConfig track = movie.Tracks[trackIndex];
            Text = track.ToString();

            List<IRemoteListItem> rows = new List<IRemoteListItem>();
            // The id and name arrays are parallel, and SettingRow shows the name at the id's
            // index.
            if (track.AudioTrackIds != null)
                rows.Add(new SettingRow(this, Resources.Audio, track.AudioTrackIds, track.AudioTrackNames, () => track.AudioTrack, v => track.AudioTrack = v));
            if (track.SubtitleTrackIds != null)
                rows.Add(new SettingRow(this, Resources.Subtitles, track.SubtitleTrackIds, track.SubtitleTrackNames, () => track.SubTitleTrack, v => track.SubTitleTrack = v));
            // Angles run from 1 to AngleCount without wrapping, so a track with 3 angles steps
            // through 1, 2 and 3 and stops at either end.
            if (track.AngleCount > 0)
                rows.Add(new SettingRow(this, Resources.Angle, 1, track.AngleCount, 1, () => track.Angle, v => track.Angle = v));
            rows.Add(new SettingRow(this, Resources.Top_Cropping, 0, 200, 2, () => track.CroppingTop, v => track.CroppingTop = v));
            SetItems(rows);
            SelectedIndex = 0;
        }

        protected override void SaveSettings()
        {
            movie.Save();
        }
    }
}
