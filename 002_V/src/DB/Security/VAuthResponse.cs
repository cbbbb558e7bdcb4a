/*
 * Mutable value type pairing a success flag with several strings and a string array.
 */
namespace V.DB.Security;

public struct VAuthResponse
{
    public bool Success { get; set; }
    public string Message { get; set; }
    public string EndPoint { get; set; }
    public string TabId { get; set; }
    /// <summary>
    /// A default instance leaves this array and every string here null.
    /// </summary>
    public string[] Features { get; set; }
    public string Cookie { get; set; }
}
