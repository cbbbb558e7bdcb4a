/*
 * Anything that can give an object key identifying it.
 */
namespace QUAREVIA.Framework.Domain.DataContract.Communication
{
    public interface IIdentifiable
    {
        object GetKey();
    }
}
