/*
 * Event data wrapping a MovieConfig, set once by the constructor and exposed read-only through the
 * MovieConfig property.
 */
using System;
using PreferencesCrm;

namespace CmPlayerTenFoot
{
    public class MovieConfigArgs : EventArgs
    {
        private MovieConfig config;

        public MovieConfigArgs(MovieConfig config)
        {
            this.config = config;
        }

        public MovieConfig MovieConfig
        {
            get
            {
                return(config);
            }
        }
    }
}
