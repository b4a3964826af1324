using System.Linq;
using MiniJSON;

namespace U8SDK
{
    /// <summary>
    /// SDK额外数据类: the game data submitted to the channel SDK, as JSON.
    /// </summary>
    public class SDKExtraGameData
    {
        public string toJSON()
        {
            return Json.Serialize(GetType().GetFields().ToDictionary(f => f.Name, f => f.GetValue(this)));
        }
    }
}
