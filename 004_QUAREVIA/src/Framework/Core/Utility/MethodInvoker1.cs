/*
 * A void delegate of one generic argument, for callbacks that return nothing.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public delegate void MethodInvoker1<TArg1>(TArg1 arg1);
}
