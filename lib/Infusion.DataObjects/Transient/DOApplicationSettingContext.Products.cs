using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        /// <summary>The price levels (LookupIDs) whose prices products keep as their static prices Sell1..Sell8.</summary>
        [DataMember] public int Products_Price1 { get; set; }
        [DataMember] public int Products_Price2 { get; set; }
        [DataMember] public int Products_Price3 { get; set; }
        [DataMember] public int Products_Price4 { get; set; }
        [DataMember] public int Products_Price5 { get; set; }
        [DataMember] public int Products_Price6 { get; set; }
        [DataMember] public int Products_Price7 { get; set; }
        [DataMember] public int Products_Price8 { get; set; }

        /// <summary>The tax group that prices are taxed by unless a product says otherwise.</summary>
        [DataMember] public int Financials_DefaultTaxGroup { get; set; }

        private Dictionary<string, object> _received;

        /// <summary>
        /// Whether the setting (named "Products.Price1" for Products_Price1) differs from the value received from the
        /// server; settings that never came from the server count as changed.
        /// </summary>
        public bool IsDirty(string settingName)
        {
            object received;
            return _received == null || !_received.TryGetValue(settingName, out received) || !Equals(received, Value(settingName));
        }

        [OnDeserialized]
        private void OnReceived(StreamingContext context)
        {
            _received = new Dictionary<string, object>();
            foreach (var property in GetType().GetProperties())
                if (property.GetIndexParameters().Length == 0)
                    _received[property.Name.Replace('_', '.')] = property.GetValue(this, null);
        }

        private object Value(string settingName)
        {
            return GetType().GetProperty(settingName.Replace('.', '_')).GetValue(this, null);
        }
    }
}
