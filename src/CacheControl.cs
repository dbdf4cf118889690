using System;
using System.Collections.Generic;

namespace System.Net.ApiService
{
    /// <summary>
    /// Cache-Control directives of a response
    /// </summary>
    public class CacheControl
    {
        /// <summary>
        /// max-age in seconds, -1 when unset
        /// </summary>
        public int MaxAge { get; set; } = -1;
        public bool NoCache { get; set; }
        public bool NoStore { get; set; }

        /// <summary>
        /// true when any directive is set
        /// </summary>
        public bool IsSet
        {
            get { return MaxAge >= 0 || NoCache || NoStore; }
        }

        /// <summary>
        /// The value of the Cache-Control header, such as "no-cache, max-age=60"
        /// </summary>
        public override string ToString()
        {
            List<string> directives = new List<string>();
            if (NoCache) directives.Add("no-cache");
            if (NoStore) directives.Add("no-store");
            if (MaxAge >= 0) directives.Add("max-age=" + MaxAge);
            return string.Join(", ", directives);
        }
    }
}
