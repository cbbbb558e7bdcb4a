/*
 * Contracts for fixed-size binary structures: reading one in place from an unsafe byte pointer,
 * writing one to a MemoryStream, and validating a byte array. StructureSize gives the number of
 * bytes the structure spans.
 */
namespace QUAREVIA.Trader.Core.MemoryMapping
{
    using System.IO;

    public interface IMappableStructure
    {
        int StructureSize { get; }
        unsafe void CastStructure(byte* pointer);
    }

    public interface IStructureSerializer
    {
        void Serialize(MemoryStream destination);
        int StructureSize { get; }
    }

    public interface IValidatedStructure
    {
        void Validate(byte[] array);
    }
}
