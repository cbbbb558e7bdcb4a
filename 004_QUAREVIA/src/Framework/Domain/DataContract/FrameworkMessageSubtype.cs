/*
 * Byte subtypes of framework messages; the type fits ISerializationObject.MessageSubtype.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public enum FrameworkMessageSubtype : byte
    {
        /// <summary>
        /// Requests and responses sit at adjacent values: 1 and 2, 4 and 5, 10 and 11, 12 and 13.
        /// The values 7, 8, 15 and 16 are unused, and the default 0 names nothing.
        /// </summary>
        TimeRequest = 1,
        TimeResponse = 2,
        MetadataUpdate = 3,
        AdministrativeRequest = 4,
        AdministrativeResponse = 5,
        DetachLoginSession = 6,
        DOMBookRequest = 9,
        TimeSeriesRequest = 10,
        TimeSeriesResponse = 11,
        SpooledDataRequest = 12,
        SpooledDataResponse = 13,
        RebroadcastComplete = 14,
        Logout = 17
    }
}
