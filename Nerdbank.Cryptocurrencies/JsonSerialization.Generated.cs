namespace Nerdbank.Cryptocurrencies
{
    using System.Text.Json.Serialization;
    using Nerdbank.Cryptocurrencies.Exchanges.Coinbase;

    /// <summary>
    /// Provides source generated contracts.
    /// </summary>
    [JsonSourceGenerationOptions]
    [JsonSerializable(typeof(ResponseItem[]))]
    [JsonSerializable(typeof(Product[]))]
    internal partial class JsonSerializationInfo : JsonSerializerContext
    {
    }
}
