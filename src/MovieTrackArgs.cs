/*
 * Event data pairing a MovieConfig with a track index, both fixed at construction and exposed
 * through read-only properties.
 */
using System;
using PreferencesCrm;
using PlayerCrm;

namespace CmPlayerTenFoot
{
    public class MovieTrackArgs : EventArgs
    {
        private MovieConfig config;
        private int trackIndex;

        public MovieTrackArgs(MovieConfig config, int trackIndex)
        {
            this.config = config;
            // The index is stored unchecked, so negative or out-of-range values reach handlers
            // unchanged.
            this.trackIndex = trackIndex;
        }

        public MovieConfig MovieConfig
        {
            get
            {
                return(config);
            }
        }

        public int TrackIndex
        {
            get
            {
                return(trackIndex);
            }
        }
    }
}
