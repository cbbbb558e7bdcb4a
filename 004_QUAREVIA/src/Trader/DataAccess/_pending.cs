// pending skeletons (temporary)
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction {
  public class UseWorkingOrder { }
  public class UseWorkingCompoundOrder { }
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState {
  public class ConnectionStatusEventArgs { }
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement {
  public class TraderFeatureEnablement { }
}
