/*
 * Loads and unloads a component; StateEnum has Loading, Loaded, Unloading and Unloaded members
 * with matching names.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    public interface ILoadableComponent
    {
        void Load();
        void Unload();
    }
}
