/*
 * Defines the integer status codes returned by the callback dispatchers, after disabling two
 * compiler warnings for this file.
 */
#pragma warning disable 8625 // CS8625 - Cannot convert null literal to non-nullable reference type.
#pragma warning disable 8321  // CS8321 - The local function is declared but never used

namespace uniffi.LightWallet;


internal static class UniffiCallbackResponseCode {
    public static int SUCCESS = 0;
    public static int ERROR = 1;
    public static int UNEXPECTED_ERROR = 2;
}
