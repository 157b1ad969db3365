/*
 * A player's attributes are held in two dictionaries, one keyed by the fixed enum and one by free
 * strings. A static table gives each enum member the attribute name it is sent under.
 */
using System.Collections.Generic;

namespace DravaRio
{
    /// <summary>The player's profile as the trackers report it: known properties by key, and free-form custom ones.</summary>
    public class PlayerProperties
    {
        /// <summary>
        /// A member added here also needs an entry in KnownPropertiesMap, or it has no attribute
        /// name to be sent under.
        /// </summary>
        public enum KnownProperties
        {
            InGameName,
            FirstName,
            LastName,
            Email,
            Dob,
            Age,
            Gender,
            Country,
            City,
            LanguageCode,
            GamecenterId,
            GoogleplayId,
            FacebookId
        }

        /// <summary>The attribute name each known property is sent under.</summary>
        public static readonly Dictionary<KnownProperties, string> KnownPropertiesMap = new Dictionary<KnownProperties, string>
        {
            { KnownProperties.InGameName, "ingame_name" },
            { KnownProperties.FirstName, "first_name" },
            { KnownProperties.LastName, "last_name" },
            { KnownProperties.Email, "email" },
            { KnownProperties.Dob, "dob" },
            { KnownProperties.Age, "age" },
            { KnownProperties.Gender, "gender" },
            { KnownProperties.Country, "profile_country" },
            { KnownProperties.City, "profile_city" },
            { KnownProperties.LanguageCode, "language_code" },
            { KnownProperties.GamecenterId, "gamecenter_id" },
            { KnownProperties.GoogleplayId, "googleplay_id" },
            { KnownProperties.FacebookId, "fb_id" }
        };

        /// <summary>
        /// Dictionary keys are unique, so each known property appears at most once; setting the
        /// same key again replaces its value.
        /// </summary>
        public Dictionary<KnownProperties, string> knownProperties = new Dictionary<KnownProperties, string>();
        /// <summary>
        /// The default string comparer is ordinal and case-sensitive, so names that differ only in
        /// case are separate entries.
        /// </summary>
        public Dictionary<string, string> customProperties = new Dictionary<string, string>();
    }
}
