/*
 * Creates a client from the factory, reads one state value at the given path, and disposes the
 * client afterwards, including when the read throws.
 */
using System;
using System.Threading.Tasks;

namespace Modal.API.Commands
{
    public static class VCommandHelper
    {
        public static async Task<T> Peek<T>(Func<Task<V.DB.IVClient>> clientFactory, params string[] path)
        {
            T result = default;
            using (var vClient = await clientFactory())
            {
                result = await vClient.PeekState<T>(path);
            }

            return result;
        }
    }
}
