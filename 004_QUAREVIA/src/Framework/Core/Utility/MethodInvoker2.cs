/*
 * A void delegate of two generic arguments, for callbacks that return nothing.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public delegate void MethodInvoker2<TArg1, TArg2>(TArg1 arg1, TArg2 arg2);
}
