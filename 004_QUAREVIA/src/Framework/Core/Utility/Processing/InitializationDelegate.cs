/*
 * A parameterless void delegate; any method with no arguments and no result fits it.
 */
namespace QUAREVIA.Framework.Core.Utility.Processing
{
    public delegate void InitializationDelegate();
}
