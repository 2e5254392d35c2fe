/*
 * Holds the settings for the random gift feature, which Newtonsoft.Json reads and writes under the
 * Chinese key name given in each JsonProperty attribute.
 */
using Newtonsoft.Json;

namespace RandomGiftPlugin;

public class PluginConfig
{
    /// <summary>是否启用随机礼物发放</summary>
    [JsonProperty("是否启用")]
    public bool Enable { get; set; } = true;

    /// <summary>发放间隔（分钟）</summary>
    [JsonProperty("间隔分钟")]
    public int IntervalMinutes { get; set; } = 5;

    /// <summary>发放的随机物品数量</summary>
    [JsonProperty("物品数量")]
    public int ItemCount { get; set; } = 1;

    /// <summary>前缀消息</summary>
    [JsonProperty("提示消息")]
    public string Message { get; set; } = "随机礼物发放！你获得了：";
}
