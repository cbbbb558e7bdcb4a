/*
 * Internal unit of work that runs inside an ORM Transaction.
 */
using Wilson.ORMapper;

namespace VeltaLia.Db
{
    internal interface IJob
    {
        void Run(Transaction transaction);
    }
}
