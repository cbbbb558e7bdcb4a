/*
 * Event handler shape whose event args carry data of type TData.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public delegate void DataEventHandler<TData>(object sender, DataEventArgs<TData> e);
}
