/*
 * A void delegate of three generic arguments, for callbacks that return nothing.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public delegate void MethodInvoker3<TArg1, TArg2, TArg3>(TArg1 arg1, TArg2 arg2, TArg3 arg3);
}
