/*
 * Lazily creates and caches two shared Newtonsoft.Json settings objects that serialize member
 * names in snake_case, one compact and one indented.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Google.Play.Games.NewtonsoftJsonUtils
{
    /// <summary>
    /// Wrapper class that exposes some commonly used Newtonsoft JSON constructs for consumers of
    /// Lifting.Utils.
    /// </summary>
    internal static class NewtonsoftJson
    {
        /// <summary>
        /// These backing fields stay null until each property is first read, and the same instance
        /// is returned on every later read.
        /// </summary>
        private static JsonSerializerSettings _snakeCaseSerializerSettings;
        private static JsonSerializerSettings _snakeCaseIndentedSerializerSettings;
        /// <summary>
        /// With this naming strategy a member named VolumeLabel is written as "volume_label".
        /// </summary>
        public static JsonSerializerSettings SnakeCaseSerializerSettings =>
            _snakeCaseSerializerSettings ??= new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy(),
                },
            };

        /// <summary>
        /// Uses the same naming as above, but spreads the output over multiple indented lines.
        /// </summary>
        public static JsonSerializerSettings SnakeCaseIndentedSerializerSettings =>
            _snakeCaseIndentedSerializerSettings ??= new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver
                {
                    NamingStrategy = new SnakeCaseNamingStrategy(),
                },
                Formatting = Formatting.Indented,
            };
    }
}
