/*
 * Defines the settings tree for randomized drops: a root object with one nested section for each
 * source (tile breaking, creatures, chests, fishing), plus shared stack limits and a coin flag.
 * Each property is bound to the Chinese key in its JsonProperty attribute, so renaming a C#
 * property leaves existing files readable, while editing a key string stops old entries from
 * matching. Every section and list is created by its initializer, so a newly constructed config
 * has no null members.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RandomMancer;

public class RandomMancerConfig
{
    [JsonProperty("物块破坏随机")]
    public TileRandomConfig Tile { get; set; } = new();
    [JsonProperty("生物随机")]
    public CreatureRandomConfig Creature { get; set; } = new();
    [JsonProperty("宝箱随机")]
    public ChestRandomConfig Chest { get; set; } = new();
    [JsonProperty("钓鱼随机")]
    public FishRandomConfig Fish { get; set; } = new();
    /// <summary>
    /// The default stack range is 1 to 10, held in two separate properties with no check that the
    /// minimum stays at or below the maximum.
    /// </summary>
    [JsonProperty("随机物品最小堆叠")]
    public int RandomItemMinStack { get; set; } = 1;
    [JsonProperty("随机物品最大堆叠")]
    public int RandomItemMaxStack { get; set; } = 10;
    [JsonProperty("允许随机掉落钱币")]
    public bool AllowCoinDrops { get; set; } = true;
}

public class TileRandomConfig
{
    [JsonProperty("启用")]
    public bool Enabled { get; set; } = true;
    [JsonProperty("阻止原掉落")]
    public bool BlockOriginal { get; set; } = false;
    [JsonProperty("掉落概率")]
    public float Chance { get; set; } = 0.25f;
    [JsonProperty("随机黑名单")]
    public List<int> Blacklist { get; set; } = new();
}

public class CreatureRandomConfig
{
    [JsonProperty("启用")]
    public bool Enabled { get; set; } = true;
    [JsonProperty("阻止原掉落")]
    public bool BlockOriginal { get; set; } = false;
    [JsonProperty("掉落概率")]
    public float Chance { get; set; } = 0.5f;
    [JsonProperty("随机黑名单")]
    public List<int> Blacklist { get; set; } = new();
}

public class ChestRandomConfig
{
    [JsonProperty("启用")]
    public bool Enabled { get; set; } = true;
    [JsonProperty("直接替换原内容")]
    public bool ReplaceOriginal { get; set; } = false;
    [JsonProperty("掉落概率")]
    public float Chance { get; set; } = 0.5f;
    [JsonProperty("随机黑名单")]
    public List<int> Blacklist { get; set; } = new();
}

/// <summary>
/// Unlike the other three sections, it has no chance setting and no block or replace setting, and
/// the sonar flag is its only extra option.
/// </summary>
public class FishRandomConfig
{
    [JsonProperty("启用")]
    public bool Enabled { get; set; } = true;
    [JsonProperty("声纳显示随机物品")]
    public bool SonarShowsRandom { get; set; } = true;
    [JsonProperty("随机黑名单")]
    public List<int> Blacklist { get; set; } = new();
}
