/*
 * Small component contracts: reading a custom configuration element from an XmlReader, a working
 * flag, log and settings folder paths, and Start/Stop for runnable components.
 */
namespace QUAREVIA.Trader.Core.ComponentFramework
{
    using System.Xml;

    public interface ICustomConfigurationElement
    {
        void DeserializeElement(XmlReader reader);
    }

    [ComponentName("FrameworkLifecycle")]
    public interface IFrameworkLifecycle
    {
        bool IsWorking { get; }
    }

    public interface IPathProvider
    {
        string LogFilesFolder { get; }
        string SettingsFolder { get; }
    }

    public interface IRunnableComponent
    {
        void Start();
        void Stop();
    }
}
