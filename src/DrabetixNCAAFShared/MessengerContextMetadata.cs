/*
 * Converts a team id to and from a flat JSON object of string pairs holding a format version and
 * the team id. ToString writes the current version, and MetadataWithContextString reads it back.
 * Instead of throwing, parsing returns null for empty input, bad JSON, a missing key, an
 * unparsable or newer version, or an empty team id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Serilog;

namespace SelreBex.DrabetixNCAAFShared
{
    public class MessengerContextMetadata
    {
        private static readonly string MetadataVersionKey = "Version";

        private const int MetadataVersion1 = 1;
        /// <summary>
        /// Parsing accepts any version up to this value, including zero or negative numbers;
        /// raising it lets payloads with newer versions through.
        /// </summary>
        private const int MetadataVersionCurrent = MetadataVersion1;

        public MessengerContextMetadata()
        { }

        public string TeamId { get; set; }

        public static MessengerContextMetadata MetadataWithTeamId(string teamId)
        {
            return new MessengerContextMetadata
            {
                TeamId = teamId
            };
        }

        public static MessengerContextMetadata MetadataWithContextString(string metadataString)
        {
            if (string.IsNullOrEmpty(metadataString))
            {
                return null;
            }

            try
            {
                // Example: {"Version":"1","TeamId":"abc"} yields metadata with TeamId abc, while a
                // Version of "2" or "x" yields null.
                Dictionary<string, string> dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(metadataString);

                if (dict == null)
                {
                    Log.ForContext("TAG", TAG).Error("Error deserializing messenger context metadata. dict is null");
                    return null;
                }

                // The indexer throws KeyNotFoundException when a key is absent; the catch below
                // turns that into a logged error and a null result.
                string strVersion = dict[MetadataVersionKey];

                int parsedVersion;
                if (!int.TryParse(strVersion, out parsedVersion))
                {
                    Log.ForContext("TAG", TAG).Error("Error deserializing messenger context metadata. Unable to parse version");
                    return null;
                }

                if (parsedVersion > MetadataVersionCurrent)
                {
                    Log.ForContext("TAG", TAG).Error("Error deserializing messenger context metadata. Unknown version");
                    return null;
                }

                string teamId = dict[MetadataTeamIdKey];
                if (string.IsNullOrEmpty(teamId))
                {
                    Log.ForContext("TAG", TAG).Error("Error deserializing messenger context metadata. No team id");
                    return null;
                }

                return MessengerContextMetadata.MetadataWithTeamId(teamId);
            }
            catch(Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Error deserializing messenger context metadata");
            }

            return null;
        }

        /// <summary>
        /// Read only inside methods, after all static fields are initialized, so its position after
        /// the methods does not matter.
        /// </summary>
        static private readonly string MetadataTeamIdKey = "TeamId";

        /// <summary>
        /// Produces the JSON that MetadataWithContextString reads, or null if serialization throws.
        /// A null TeamId is written as JSON null, and parsing later rejects it as an empty team id.
        /// </summary>
        public override string ToString()
        {
            var dict = new Dictionary<string, string>
            {
                {MetadataVersionKey, MetadataVersionCurrent.ToString()},
                {MetadataTeamIdKey, TeamId}
            };

            try
            {
                return JsonConvert.SerializeObject(dict);
            }
            catch(Exception e)
            {
                Log.ForContext("TAG", TAG).Error(e, "Error serializing messenger context metadata");
            }

            return null;
        }

        private static readonly string TAG = "MessengerContextMetadata";
    }
}
