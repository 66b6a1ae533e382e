/*
 * Wi-Fi password states that Json.NET converts through StringEnumConverter, using their EnumMember
 * strings instead of integers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Gem.Rest
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum WifiPasswordState
    {
        [EnumMember(Value = "open")]
        Open,
        [EnumMember(Value = "wrongPassword")]
        WrongPassword,
        [EnumMember(Value = null)]
        None,
    }
}
