/*
 * Administrative commands as byte values 0 to 4, from MakeActive to SwitchNetwork.
 */
namespace QUAREVIA.Framework.Domain.Data.Communication
{
    public enum AdministrativeCommand : byte
    {
        MakeActive = 0,
        MakePassive = 1,
        LogIn = 2,
        LogOff = 3,
        SwitchNetwork = 4
    }
}
