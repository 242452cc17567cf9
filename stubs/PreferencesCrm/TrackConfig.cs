// Replacement for the maker's settings library (PreferencesCrm): the settings of one track of a
// movie, saved with its MovieConfig.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PreferencesCrm
{
    [DataContract(Namespace = "")]
    public class TrackConfig
    {
        [DataMember] private string name;
        [DataMember] private string extension;

        public TrackConfig(string name, string extension)
        {
            this.name = name;
            this.extension = extension;
        }

        /// <summary>The transport-stream program, or the title's index in its title set.</summary>
        [DataMember] public int Program { get; set; }
        /// <summary>The IFO file of a DVD title.</summary>
        [DataMember] public string InfoFile { get; set; }
        [DataMember] public int AngleCount { get; set; }
        [DataMember] public int Angle { get; set; }
        /// <summary>In seconds.</summary>
        [DataMember] public int Duration { get; set; }
        /// <summary>In bytes.</summary>
        [DataMember] public long Length { get; set; }
        [DataMember] public List<long> BookMarkList { get; set; } = new List<long>();
        [DataMember] public int AudioTrack { get; set; }
        [DataMember] public int SubTitleTrack { get; set; }
        [DataMember] public int CroppingTop { get; set; }
        [DataMember] public int[] AudioTrackIds { get; private set; }
        [DataMember] public string[] AudioTrackNames { get; private set; }
        [DataMember] private int[] subtitleForAudio;
        [DataMember] public int[] SubtitleTrackIds { get; private set; }
        [DataMember] public string[] SubtitleTrackNames { get; private set; }

        public void SetAudioTrackList(int[] ids, string[] names, int[] subtitleForAudio)
        {
            AudioTrackIds = ids;
            AudioTrackNames = names;
            this.subtitleForAudio = subtitleForAudio;
        }

        public void SetSubtitleTrackList(int[] ids, string[] names)
        {
            SubtitleTrackIds = ids;
            SubtitleTrackNames = names;
        }

        public override string ToString()
        {
            return name;
        }
    }
}
