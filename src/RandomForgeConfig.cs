using Newtonsoft.Json;
using RandomGiftPlugin;
using RandomMancer;
using RandomMayhem;

namespace RandomForge;

/// <summary>
/// 随机锻造主配置类，包含三大功能模块的配置
/// </summary>
public class RandomForgeConfig
{
    /// <summary>
    /// [嵌套属性] 随机事件系统的配置
    /// </summary>
    [JsonProperty("随机事件")]
    public RandomMayhemConfig Mayhem { get; set; } = new RandomMayhemConfig();

    /// <summary>
    /// [嵌套属性] 随机掉落系统的配置
    /// </summary>
    [JsonProperty("随机掉落")]
    public RandomMancerConfig Mancer { get; set; } = new RandomMancerConfig();

    /// <summary>
    /// [嵌套属性] 随机礼物系统的配置
    /// </summary> 
    [JsonProperty("随机礼物")]
    public PluginConfig Gift { get; set; } = new PluginConfig();
}
