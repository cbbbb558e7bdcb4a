using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using QUAREVIA.Framework.Core.Utility;
using QUAREVIA.Framework.Domain.DataContract;

namespace QUAREVIA.Framework.Domain.Data
{
    /// <summary>
    /// Implements specialized IP connection data
    /// </summary>
    public class IPConnectionData : IIPConnectionData {
        #region Private members
        private readonly IPEndPoint _addressAndPort;
        private readonly IPAddress _multicastIP;
        private readonly ConnectionProtocolType _protocol;
        #endregion

        #region Public events/properties/methods

        public IPConnectionData(string ipAddress, int port, string multicastIP, ConnectionProtocolType protocol) {
            // Parsing throws for a null or malformed address; surrounding whitespace is tolerated.
            _addressAndPort = new IPEndPoint(IPAddress.Parse(ipAddress.Trim()), port);

            // The multicast address is parsed only for UDP_Multicast; for other protocols it is
            // ignored and MulticastIP stays null.
            if (protocol == ConnectionProtocolType.UDP_Multicast) {
                _multicastIP = IPAddress.Parse(multicastIP.Trim());
            }
            _protocol = protocol;
        }

        #region Overrides of Object

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj) {
            if (ReferenceEquals(this, obj)) {
                return true;
            }
            var otherIPConnectionData = obj as IPConnectionData;
            if (otherIPConnectionData != null && AddressAndPort.Equals(otherIPConnectionData.AddressAndPort)) {
                // The multicast check is one-sided: when this instance has no multicast address,
                // the other's address is not compared. Equality can therefore differ depending on
                // which side calls it.
                if (MulticastIP == null || MulticastIP.Equals(otherIPConnectionData.MulticastIP)) {
                    return Protocol == otherIPConnectionData.Protocol;
                }
            }
            return false;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. 
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode() {
            var result = 0;
            // The hash combines the same three fields that Equals compares.
            result = result.hash(AddressAndPort);
            result = result.hash(MulticastIP);
            result = result.hash(Protocol);
            return result;
        }

        /// <summary>
        /// Returns string value.
        /// </summary>
        public override string ToString()
        {
            return new ToStringUtility(typeof(IPConnectionData))
                .Append("AddressAndPort", AddressAndPort)
                .Append("Multicast IP", MulticastIP)
                .Append("ConnectionProtocolType", Protocol)
                .ToString();
        }
        #endregion

        /// <summary>
        /// Gets TCP IP Address and port
        /// </summary>
        public IPEndPoint AddressAndPort {
            get { return _addressAndPort; }
        }

        /// <summary>
        /// Gets UDP Multicast IP Address
        /// </summary>
        public IPAddress MulticastIP {
            get { return _multicastIP; }
        }

        /// <summary>
        /// Gets network protocol
        /// </summary>
        public ConnectionProtocolType Protocol {
            get { return _protocol; }
        }
        #endregion
    }
}
