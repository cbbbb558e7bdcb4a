/*
 * Builds a gateway cancel-all-orders request from one or more AllOrdersFilter values and a time.
 * The constructor checks the filters and at once converts them into one ORDERSPEC entry per
 * filter, in the same order. These entries sit under a single CANCELALLORDERSType that also
 * carries the time and the action guid. CreateDoc then attaches that element and lets the base
 * class produce the document.
 */
using System;

namespace QUAREVIA.Trader.DataAccess.Gateway.Protocol.OrderAction
{
    public class CancelAllOrdersMessage : GatewayOrderActionMessage
    {
        private readonly CANCELALLORDERSType _cancelAllOrdersXML;
        public readonly AllOrdersFilter[] Filters;
        public readonly DateTime CancelAllOrdersTime;

        public CancelAllOrdersMessage(AllOrdersFilter[] filters, DateTime cancelAllOrdersTime)
        {
            // The array must be non-null, non-empty and free of null elements; each failing case
            // throws ArgumentException before anything is built.
            if (filters == null)
            {
                throw new ArgumentException("Filter is null");
            }
            if (filters.Length == 0)
            {
                throw new ArgumentException("Filter needs to contain at least one element");
            }
            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i] == null)
                {
                    throw new ArgumentException("Filter element is null");
                }
            }
            CancelAllOrdersTime = cancelAllOrdersTime;
            Filters = filters;
            // The XML element is fully built in this constructor, so changing the filters array
            // afterwards does not alter what CreateDoc sends.
            _cancelAllOrdersXML = new CANCELALLORDERSType {@when = CancelAllOrdersTime.ToGatewayString()};
            _cancelAllOrdersXML.cxlguid = ActionGuid.ToString();
            _cancelAllOrdersXML.ORDERSPEC = new ORDERSPECType[Filters.Length];
            for (int i = 0; i < Filters.Length; i++)
            {
                _cancelAllOrdersXML.ORDERSPEC[i] = new ORDERSPECType();
                _cancelAllOrdersXML.ORDERSPEC[i].ACCTID = new GatewayAccountId();
                _cancelAllOrdersXML.ORDERSPEC[i].ACCTID.Value = Filters[i].AccountID.ToString();
                _cancelAllOrdersXML.ORDERSPEC[i].Parked = Filters[i].Parked.ToGatewayBoolean();

                // A Side value other than these three leaves Side at the new ORDERSPECType's
                // default.
                switch (Filters[i].Side)
                {
                    case AllOrderFilterSide.All:
                        _cancelAllOrdersXML.ORDERSPEC[i].Side = GatewayOrderSideFilter.SIDEALL;
                        break;
                    case AllOrderFilterSide.Sell:
                        _cancelAllOrdersXML.ORDERSPEC[i].Side = GatewayOrderSideFilter.SIDESELL;
                        break;
                    case AllOrderFilterSide.Buy:
                        _cancelAllOrdersXML.ORDERSPEC[i].Side = GatewayOrderSideFilter.SIDEBUY;
                        break;
                }

                if (Filters[i].Symbol != null)
                {
                    _cancelAllOrdersXML.ORDERSPEC[i].sym = Filters[i].Symbol;
                }

                // Only All maps to ALL; every other Which value becomes UNTRIGGERED.
                _cancelAllOrdersXML.ORDERSPEC[i].which = Filters[i].Which == AllOrderFilterWhich.All
                                                             ? ORDERSPECTypeWhich.ALL
                                                             : ORDERSPECTypeWhich.UNTRIGGERED;

                _cancelAllOrdersXML.ORDERSPEC[i].CurrentDayOnly = Filters[i].CurrentDayOnly.ToGatewayBoolean();
            }
        }

        protected override GatewayXmlRoot CreateDoc()
        {
            // Assigned before the base call so that the request built there carries this element.
            OrderActionItem = _cancelAllOrdersXML;
            return base.CreateDoc();
        }
    }
}
