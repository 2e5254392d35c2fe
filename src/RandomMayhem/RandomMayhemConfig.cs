/*
 * Defines the full settings tree for random events: a root object with sections for the master
 * switches, trigger probability and weights, each event kind, and chat messages. Sections that
 * offer several sub-actions carry their own sub-weight class next to a matching set of allow
 * flags. Each property is bound to a Chinese JSON key through JsonProperty, and each nested
 * section and list is created by its initializer, so a newly constructed config is complete
 * without any file. No property here checks its own value or how it relates to another property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RandomMayhem;

public class RandomMayhemConfig
{
    /// <summary>
    /// PluginSection holds one on/off flag for each event kind, and these flags are stored apart
    /// from the Enabled flags that TileSection and DisasterSection also carry.
    /// </summary>
    [JsonProperty("插件设置")]
    public PluginSection Plugin { get; set; } = new();

    [JsonProperty("概率设置")]
    public ProbabilitySection Probability { get; set; } = new();

    [JsonProperty("生物召唤设置")]
    public SpawnSection Spawn { get; set; } = new();

    [JsonProperty("物品变化设置")]
    public ItemSection Item { get; set; } = new();

    [JsonProperty("血量蓝量设置")]
    public HealthManaSection HealthMana { get; set; } = new();

    [JsonProperty("插件额外弹幕设置")]
    public ProjectileSection Projectile { get; set; } = new();

    [JsonProperty("增益减益设置")]
    public BuffSection Buff { get; set; } = new();

    [JsonProperty("方块变化设置")]
    public TileSection Tile { get; set; } = new();

    [JsonProperty("天灾事件设置")]
    public DisasterSection Disaster { get; set; } = new();

    [JsonProperty("消息设置")]
    public MessageSection Message { get; set; } = new();
}

public class PluginSection
{
    [JsonProperty("启用插件")]
    public bool Enabled { get; set; } = true;

    [JsonProperty("启用生物召唤")]
    public bool SpawnEnabled { get; set; } = true;

    [JsonProperty("启用物品变化")]
    public bool ItemEnabled { get; set; } = true;

    [JsonProperty("启用血量蓝量变化")]
    public bool HealthManaEnabled { get; set; } = true;

    [JsonProperty("启用插件额外弹幕")]
    public bool ProjectileEnabled { get; set; } = true;

    [JsonProperty("启用增益减益")]
    public bool BuffEnabled { get; set; } = true;

    [JsonProperty("启用方块变化")]
    public bool TileEnabled { get; set; } = true;

    [JsonProperty("启用天灾事件")]
    public bool DisasterEnabled { get; set; } = true;
}

public class ProbabilitySection
{
    /// <summary>
    /// The chance defaults to 1.5 and the cooldown to 3 seconds, and both are doubles, so
    /// fractional values survive a round trip through the file.
    /// </summary>
    [JsonProperty("全局触发概率_百分比")]
    public double GlobalChancePercent { get; set; } = 1.5;

    [JsonProperty("触发冷却_秒")]
    public double CooldownSeconds { get; set; } = 3.0;

    [JsonProperty("子事件权重")]
    public EventWeights Weights { get; set; } = new();
}

/// <summary>
/// The default weights add up to 100 (20 + 25 + 15 + 10 + 10 + 10 + 10), with one weight for each
/// of the seven event toggles in PluginSection.
/// </summary>
public class EventWeights
{
    [JsonProperty("生物召唤")]
    public int Spawn { get; set; } = 20;

    [JsonProperty("物品变化")]
    public int Item { get; set; } = 25;

    [JsonProperty("血量蓝量变化")]
    public int HealthMana { get; set; } = 15;

    [JsonProperty("插件额外弹幕")]
    public int Projectile { get; set; } = 10;

    [JsonProperty("增益减益")]
    public int Buff { get; set; } = 10;

    [JsonProperty("方块变化")]
    public int Tile { get; set; } = 10;

    [JsonProperty("天灾事件")]
    public int Disaster { get; set; } = 10;
}

/// <summary>
/// The defaults add up to 100 (25 + 20 + 20 + 15 + 20), with one weight for each sub-action that
/// ItemSection can allow or forbid.
/// </summary>
public class ItemSubWeights
{
    [JsonProperty("给予物品")]
    public int Give { get; set; } = 25;

    [JsonProperty("减少物品")]
    public int Reduce { get; set; } = 20;

    [JsonProperty("更改数量")]
    public int ChangeStack { get; set; } = 20;

    [JsonProperty("更换ID")]
    public int ChangeId { get; set; } = 15;

    [JsonProperty("随机修饰词")]
    public int RandomPrefix { get; set; } = 20;
}

/// <summary>
/// The defaults add up to 100 (30 + 20 + 30 + 20), with one weight for each allow flag in
/// HealthManaSection.
/// </summary>
public class HealthManaSubWeights
{
    [JsonProperty("当前血量")]
    public int CurrentHealth { get; set; } = 30;

    [JsonProperty("当前蓝量")]
    public int CurrentMana { get; set; } = 20;

    [JsonProperty("血量上限")]
    public int MaxHealth { get; set; } = 30;

    [JsonProperty("蓝量上限")]
    public int MaxMana { get; set; } = 20;
}

/// <summary>
/// The defaults add up to 100 (35 + 35 + 30), with one weight for each allow flag in TileSection.
/// </summary>
public class TileSubWeights
{
    [JsonProperty("放置方块")]
    public int Place { get; set; } = 35;

    [JsonProperty("移除方块")]
    public int Remove { get; set; } = 35;

    [JsonProperty("替换方块")]
    public int Replace { get; set; } = 30;
}

/// <summary>
/// The defaults add up to 100 (20 + 15 + 30 + 20 + 10 + 5). Every kind except sandstorm has a
/// matching count or duration setting in DisasterSection.
/// </summary>
public class DisasterSubWeights
{
    [JsonProperty("流星雨")]
    public int MeteorShower { get; set; } = 20;

    [JsonProperty("陨石雨")]
    public int MeteorDrop { get; set; } = 15;

    [JsonProperty("巨石雨")]
    public int BoulderRain { get; set; } = 30;

    [JsonProperty("暴雨降临")]
    public int HeavyRain { get; set; } = 20;

    [JsonProperty("暴雪降临")]
    public int Blizzard { get; set; } = 10;

    [JsonProperty("沙尘暴")]
    public int Sandstorm { get; set; } = 5;
}

/// <summary>
/// Count and distance are each given as a min/max pair, defaulting to 1–3 and 5–15, and three
/// separate percentage settings for special spawn kinds sit alongside them.
/// </summary>
public class SpawnSection
{
    [JsonProperty("单次召唤数量_最小")]
    public int MinCount { get; set; } = 1;

    [JsonProperty("单次召唤数量_最大")]
    public int MaxCount { get; set; } = 3;

    [JsonProperty("召唤距离_最小格")]
    public int MinDistance { get; set; } = 5;

    [JsonProperty("召唤距离_最大格")]
    public int MaxDistance { get; set; } = 15;

    [JsonProperty("Boss召唤概率_百分比")]
    public double BossChancePercent { get; set; } = 5.0;

    [JsonProperty("友好生物概率_百分比")]
    public double FriendlyChancePercent { get; set; } = 10.0;

    [JsonProperty("NPC召唤概率_百分比")]
    public double NpcChancePercent { get; set; } = 5.0;

    [JsonProperty("生物黑名单_ID列表")]
    public List<int> Blacklist { get; set; } = new();
}

public class ItemSection
{
    [JsonProperty("允许给予物品")]
    public bool AllowGive { get; set; } = true;

    [JsonProperty("允许减少物品")]
    public bool AllowReduce { get; set; } = true;

    [JsonProperty("允许更改数量")]
    public bool AllowChangeStack { get; set; } = true;

    [JsonProperty("允许更换ID")]
    public bool AllowChangeId { get; set; } = true;

    [JsonProperty("允许随机修饰词")]
    public bool AllowRandomPrefix { get; set; } = true;

    /// <summary>
    /// The default cap is 9999, stored as a plain int.
    /// </summary>
    [JsonProperty("最大堆叠数")]
    public int MaxStack { get; set; } = 9999;

    /// <summary>
    /// This is the only list in this tree with a non-empty default, and it holds three item IDs.
    /// </summary>
    [JsonProperty("物品黑名单_ID列表")]
    public List<int> Blacklist { get; set; } = new() { 71, 72, 73 };

    [JsonProperty("子行为权重")]
    public ItemSubWeights SubWeights { get; set; } = new();
}

public class HealthManaSection
{
    [JsonProperty("允许当前血量变化")]
    public bool AllowCurrentHealth { get; set; } = true;

    [JsonProperty("允许当前蓝量变化")]
    public bool AllowCurrentMana { get; set; } = true;

    [JsonProperty("允许血量上限变化")]
    public bool AllowMaxHealth { get; set; } = true;

    [JsonProperty("允许蓝量上限变化")]
    public bool AllowMaxMana { get; set; } = true;

    /// <summary>
    /// Lethal has no initializer, so it is the only flag in this section that starts false.
    /// </summary>
    [JsonProperty("扣血致死")]
    public bool Lethal { get; set; }

    /// <summary>
    /// The denominator defaults to 7 and is stored as a whole number.
    /// </summary>
    [JsonProperty("变化比例分母")]
    public int Denominator { get; set; } = 7;

    [JsonProperty("上限变化_最小值")]
    public int MaxChangeMin { get; set; } = 5;

    [JsonProperty("上限变化_最大值")]
    public int MaxChangeMax { get; set; } = 50;

    /// <summary>
    /// Min 5, max 50 and step 5 are independent values. With the defaults, 50 − 5 = 45 is an exact
    /// multiple of 5, so stepping from 5 covers ten values, from 5 through 50.
    /// </summary>
    [JsonProperty("上限变化_步长")]
    public int MaxChangeStep { get; set; } = 5;

    [JsonProperty("子行为权重")]
    public HealthManaSubWeights SubWeights { get; set; } = new();
}

public class ProjectileSection
{
    [JsonProperty("允许插件生成额外弹幕")]
    public bool AllowExtra { get; set; } = true;

    [JsonProperty("单次数量_最小")]
    public int MinCount { get; set; } = 1;

    [JsonProperty("单次数量_最大")]
    public int MaxCount { get; set; } = 5;

    /// <summary>
    /// The blacklist and whitelist are separate lists, both empty by default, and nothing in this
    /// class decides which one wins when an ID appears in both.
    /// </summary>
    [JsonProperty("弹幕黑名单_ID列表")]
    public List<int> Blacklist { get; set; } = new();

    [JsonProperty("弹幕白名单_ID列表")]
    public List<int> Whitelist { get; set; } = new();
}

public class BuffSection
{
    [JsonProperty("允许增益")]
    public bool AllowBuff { get; set; } = true;

    [JsonProperty("允许减益")]
    public bool AllowDebuff { get; set; } = true;

    [JsonProperty("单次最多数量")]
    public int MaxCount { get; set; } = 3;

    /// <summary>
    /// Durations are whole seconds, ranging from 10 to 300 by default.
    /// </summary>
    [JsonProperty("最短持续时间_秒")]
    public int MinDurationSec { get; set; } = 10;

    [JsonProperty("最长持续时间_秒")]
    public int MaxDurationSec { get; set; } = 300;

    [JsonProperty("Buff黑名单_ID列表")]
    public List<int> Blacklist { get; set; } = new();
}

public class TileSection
{
    /// <summary>
    /// This flag uses the same JSON key string as PluginSection.TileEnabled. The two live in
    /// different JSON objects, so they are read and saved as independent values.
    /// </summary>
    [JsonProperty("启用方块变化")]
    public bool Enabled { get; set; } = true;

    [JsonProperty("单次影响半径_最小格")]
    public int MinRadius { get; set; } = 1;

    [JsonProperty("单次影响半径_最大格")]
    public int MaxRadius { get; set; } = 5;

    [JsonProperty("单次影响方块数_最小")]
    public int MinCount { get; set; } = 1;

    [JsonProperty("单次影响方块数_最大")]
    public int MaxCount { get; set; } = 20;

    [JsonProperty("允许放置方块")]
    public bool AllowPlace { get; set; } = true;

    [JsonProperty("允许移除方块")]
    public bool AllowRemove { get; set; } = true;

    [JsonProperty("允许替换方块")]
    public bool AllowReplace { get; set; } = true;

    [JsonProperty("子行为权重")]
    public TileSubWeights SubWeights { get; set; } = new();

    /// <summary>
    /// Both ID lists start empty. Like the projectile lists, the whitelist and blacklist are kept
    /// separately, with no precedence defined here.
    /// </summary>
    [JsonProperty("可用方块_ID列表")]
    public List<int> Whitelist { get; set; } = new();

    [JsonProperty("方块黑名单_ID列表")]
    public List<int> Blacklist { get; set; } = new();

    /// <summary>
    /// It defaults to true.
    /// </summary>
    [JsonProperty("不破坏背景墙")]
    public bool NoWall { get; set; } = true;
}

public class DisasterSection
{
    /// <summary>
    /// This flag is separate from PluginSection.DisasterEnabled, which sits in a different JSON
    /// object.
    /// </summary>
    [JsonProperty("启用天灾事件")]
    public bool Enabled { get; set; } = true;

    [JsonProperty("子行为权重")]
    public DisasterSubWeights SubWeights { get; set; } = new();

    [JsonProperty("流星雨_数量")]
    public int MeteorShowerCount { get; set; } = 15;

    [JsonProperty("陨石_数量")]
    public int MeteorCount { get; set; } = 1;

    [JsonProperty("巨石雨_数量")]
    public int BoulderCount { get; set; } = 5;

    [JsonProperty("暴雨_持续时间_秒")]
    public int HeavyRainDurationSec { get; set; } = 120;

    [JsonProperty("暴雪_持续时间_秒")]
    public int BlizzardDurationSec { get; set; } = 120;

    /// <summary>
    /// This cooldown defaults to 300 seconds and is a separate value from
    /// ProbabilitySection.CooldownSeconds, which defaults to 3 seconds.
    /// </summary>
    [JsonProperty("天灾冷却_秒")]
    public double CooldownSeconds { get; set; } = 300;
}

public class MessageSection
{
    [JsonProperty("事件触发提示")]
    public bool EventHint { get; set; } = true;

    /// <summary>
    /// These messages are stored as plain text, and the slash command named inside them is only
    /// part of that text.
    /// </summary>
    [JsonProperty("首次登录提示")]
    public string FirstLogin { get; set; } = "欢迎！如果你身上没有镐子，可以随时输入 /请求投资 获取一把铜镐。";

    [JsonProperty("投资成功消息")]
    public string InvestSuccess { get; set; } = "投资成功！你获得了一把 [轻] 铜镐。";

    [JsonProperty("投资_背包满消息")]
    public string InvestFull { get; set; } = "背包空间不足，请清理背包后再使用 /请求投资。";
}
