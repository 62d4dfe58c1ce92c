/*
 * Plain data classes: Build holds a numbered release's URL, release notes, date, Version and
 * bundle model; BundleInfoReleaseNotes maps a JSON releaseNotes field onto ReleaseNotes.
 */
using System;
using Newtonsoft.Json;
using JalveLor.Bundle;

namespace JalveLor.Robotics.Cloud
{
    public class Build
    {
        public int Number { get; set; }
        public string Url { get; set; }
        public string ReleaseNotes { get; set; }

        public DateTime ReleaseDate { get; set; }

        public Version Version { get; set; }

        public RalretraBoxBundleModel BundleInfo { get; set; }
    }

    public class BundleInfoReleaseNotes
    {
        [JsonProperty("releaseNotes")]
        public string ReleaseNotes { get; set; }
    }
}
