/*
 * An App for a contact; its contact id, lookup key, favourite flag and URI are runtime-only and
 * never written to JSON.
 */
using Newtonsoft.Json;

namespace Com.TalmeRex.Launcher.WinX.Data.App
{
    public class ContactApp : App
    {
        [JsonIgnore]
        public long contactId { get; set; }

        [JsonIgnore]
        public string contactLookup { get; set; }

        [JsonIgnore]
        public bool IsFavorite { get; set; }

        [JsonIgnore]
        public string UriString { get; set; }
    }
}
