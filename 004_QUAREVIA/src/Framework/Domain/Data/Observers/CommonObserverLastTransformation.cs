/*
 * Transforms by discarding the previously transformed value and returning the newest value
 * unchanged.
 */
using QUAREVIA.Framework.Domain.DataContract.Observers;

namespace QUAREVIA.Framework.Domain.Data.Observers
{
  public sealed class CommonObserverLastTransformation<T> : IObserverLastTransformation<T>
  {
    public T Transform(T previouslyTransformedLast, T lastToTransform)
    {
      return lastToTransform;
    }
  }
}
