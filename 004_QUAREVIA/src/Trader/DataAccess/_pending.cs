// pending skeletons (temporary)
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction {
  public class UseWorkingOrder { }
  public class UseWorkingCompoundOrder { }
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.Session.LoginModule {
  public class DataServerLoginModule { }
  public class SecBufLoginModule { }
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState {
  public class ConnectionStatusEventArgs { }
}
namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement {
  public class TraderFeatureEnablement { }
}
namespace QUAREVIA.Trader.DataAccess.IMS {
  public class ImsSessionImpl { }
}
namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.IMS {
  public class LoginRequest { }
  public class LoginResponse { }
  public class LogoutMessage { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol {
  public interface IDataServerData { }
  public interface IDataServerRequestData { }
  public interface IDataServerDataFactory { }
  public interface IDataServerDataVisitor { }
  public interface IDataServerParser { }
  public interface IDataLineParserFactory { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol {
  public class ClientRequestDataWithoutLength { }
  public class SecBufRequestData { }
  public class ATime { }
  public class MTRequestContractListData { }
  public class ClientRequestTimeoutException { }
  public class LastBidAskTrade { }
  public class SymbolSuffix { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Enums {
  public enum ClientDataRequestType { }
  public enum FilterListTypes { }
  public enum MTDataType { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable {
  public class BATE { }
  public class BatTime { }
  public class OptionBatTime { }
  public class FutureContractInfo2005 { }
  public class FutureContractInfo2013 { }
  public class FXCashContractInfo2013 { }
  public class FutureContractSessionData { }
  public class FutureContractSessionInfo { }
  public class FXCashContractSessionInfo { }
  public class VolumeFXCashContractSessionData { }
  public class ContractSessionDataEx { }
  public class OptionVolume { }
  public class SessionData { }
  public class DataServerResponseFormatException { }
  public class MTBufferHeader { }
  public class InfoEntityHeader { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Protocol.MasterTable {
  public interface IMasterTableData { }
  public interface IMasterTableDataVisitor { }
  public interface IConcreteContractInfo { }
  public interface IOptionContractInfo { }
  public interface ISessionData { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories {
  public class CommodityFactory { }
  public class ContractFactory { }
  public class OptionLdFactory { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.MasterTable.Data.Factories {
  public interface IMasterTableElementFactory { }
}
namespace QUAREVIA.Trader.DataAccess.DataServer.Price {
  public class DecimalPriceScale { }
}
