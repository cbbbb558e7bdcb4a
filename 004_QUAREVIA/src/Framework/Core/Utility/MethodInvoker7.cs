/*
 * A void delegate of seven generic arguments, for callbacks that return nothing.
 */
namespace QUAREVIA.Framework.Core.Utility
{
    public delegate void MethodInvoker7<TArg1, TArg2, TArg3, TArg4, TArg5, TArg6, TArg7>(TArg1 arg1, TArg2 arg2, TArg3 arg3, TArg4 arg4, TArg5 arg5, TArg6 arg6, TArg7 arg7);
}
