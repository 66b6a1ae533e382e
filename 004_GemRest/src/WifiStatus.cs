/*
 * Wi-Fi network statuses that Json.NET writes and reads as their EnumMember strings instead of
 * integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Gem.Rest
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WifiStatus
    {
        [EnumMember(Value = "default")]
        Default,
        [EnumMember(Value = "favourite")]
        Favourite,
        [EnumMember(Value = "hidden")]
        Hidden,
        [EnumMember(Value = null)]
        None,
        /// <summary>
        /// Declared after None, Line has the underlying value 4. The converter writes its string,
        /// so this order matters only for numeric casts.
        /// </summary>
        [EnumMember(Value = "line")]
        Line,
    }
}
