/*
 * An object that can be assigned from another object through Assign.
 */
namespace QUAREVIA.Framework.Domain.DataContract
{
    public interface IAssignable
    {
        void Assign(object obj);
    }
}
