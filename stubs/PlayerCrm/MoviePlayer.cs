// Plain stand-in for the maker's playback engine (PlayerCrm), which is not rebuilt here: nothing
// is decoded; the source is taken to play at a nominal rate of 1,000,000 bytes a second.
using System;
using RendererCrm;

namespace PlayerCrm
{
    public class MoviePlayer
    {
        internal const float BytesPerSecond = 1000000f;

        private SourceAnalyzer source;

        public MoviePlayer(PlayerRenderer renderer, SourceAnalyzer source)
        {
            this.source = source;
        }

        public SubTextRenderer SubTextRenderer { get; set; }

        /// <summary>The nominal playing time of the whole source.</summary>
        internal TimeSpan Duration
        {
            get { return TimeSpan.FromSeconds(source.Length / BytesPerSecond); }
        }

        /// <summary>The byte offset reached after the given milliseconds, at most the length.</summary>
        public long PositionOfTime(float milliseconds)
        {
            return Math.Min((long)(milliseconds / 1000f * BytesPerSecond), source.Length);
        }
    }
}
