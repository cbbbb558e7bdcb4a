/*
 * Gives the configuration as XML and the system's id, type and version; SetSystemId is the only
 * member here that changes anything.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public interface IConfiguration
    {
        string GetConfigurationXML();
        int GetSystemId();
        void SetSystemId(int newSystemId);
        SystemTypeCode GetSystemType();
        string GetSystemVersion();
    }
}
