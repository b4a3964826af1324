using System.Linq;
using MiniJSON;

namespace U8SDK
{
    /// <summary>
    /// 支付参数: what the game sells, to whom; orderID and extension come from the U8 server.
    /// </summary>
    public class SDKPayParams
    {
        public string productId;
        public string productName;
        public string productDesc;
        public int price;
        public string roleId;
        public string roleName;
        public string serverId;
        public string serverName;
        public string orderID;
        public string extension;

        public string toJSON()
        {
            return Json.Serialize(GetType().GetFields().ToDictionary(f => f.Name, f => f.GetValue(this)));
        }
    }
}
