/*
 * Looks up player-facing messages in a single English table, with no other language and no
 * fallback text.
 */
using System.Collections.Generic;

namespace ColoringLuna
{
    /// <summary>
    /// The player-facing text of each key.
    /// </summary>
    public static class Localized
    {
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "please_check_the_network_status", "Please check the network status." },
            { "please_try_again", "Please try again." },
            { "saved", "Saved." },
            { "there_is_no_saved_data", "There is no saved data." },
            { "data_has_been_loaded", "Data has been loaded." },
            { "data_has_already_loaded_from_the_server", "Data has already been loaded from the server." },
        };

        public static string GetString(string key)
        {
            // A key missing from the table throws KeyNotFoundException instead of returning a
            // default.
            return English[key];
        }
    }
}
