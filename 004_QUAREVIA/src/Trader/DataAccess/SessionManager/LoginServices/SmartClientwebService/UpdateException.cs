using System;
using QUAREVIA.Trader.Core.Exceptions;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.SmartClientwebService
{
    /// <summary>The SmartClient web service refused the update check with an error of its own.</summary>
    [Serializable]
    public sealed class UpdateException : QUAREVIALocalizableException
    {
        public UpdateException(string message, string localizedMessage)
            : base(message, localizedMessage)
        {
        }
    }
}
