/*
 * Component home for IAuthServiceWrapper whose private constructor blocks outside instantiation.
 */
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
    class AuthServiceWrapperHome : ComponentHome<IAuthServiceWrapper>
    {
        private AuthServiceWrapperHome()
        { 
        }
    }
}
