/*
 * Produces a new transformed last value from the previously transformed one and the newest last
 * value.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Observers
{
    public interface IObserverLastTransformation<T>
    {
        T Transform(T previouslyTransformedLast, T lastToTransform);
    }
}
