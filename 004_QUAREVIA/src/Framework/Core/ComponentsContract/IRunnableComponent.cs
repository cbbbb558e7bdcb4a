/*
 * Starts and stops a component; this is the run half of a lifecycle whose load half is
 * ILoadableComponent.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public interface IRunnableComponent
    {
        void Start();
        void Stop();
    }
}
