/*
 * Result of an administrative command: Success 0 or Failure 1.
 */
namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public enum AdministrativeResponseCode
    {
        Success = 0,
        Failure = 1
    }
}
