/*
 * Creates objects by type and passes inputParameters along. The generic form returns the typed
 * object; the Type form returns object, for types known only at run time.
 */
namespace QUAREVIA.Framework.Core.ComponentsContract
{
    using System;

    public interface IComponentManager
    {
        TObject CreateObject<TObject>(params object[] inputParameters);
        object CreateObject(Type objectType, params object[] inputParameters);
    }
}
