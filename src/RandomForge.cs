/*
 * Combines three random-gameplay features in one TShock server plugin, all driven by one JSON
 * config file. The first fires chaos events on players who are moving or using items. The second
 * randomizes drops from broken tiles, killed NPCs, opened chests and fishing. The third runs a
 * timer that gives every logged-in player a random item. Initialize loads the config, builds id
 * pools from game data, and only then derives the weight tables, because an event category is
 * enabled only when its pool is non-empty; reload repeats that same order. The update hook checks
 * each player's cooldown and chance, then walks cumulative weights to pick an event and sub-event.
 * Drop hooks check HashSet blacklists rebuilt on every load, and admin commands flip drop toggles
 * and rewrite the whole merged file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Terraria;
using Terraria.DataStructures;
using Terraria.ID;
using TerrariaApi.Server;
using TShockAPI;
using TShockAPI.Configuration;
using TShockAPI.Hooks;
using RandomMayhem;
using RandomMancer;

namespace RandomForge
{
    /// <summary>
    /// RandomForge 随机熔炉 v1.1.1
    /// = RandomMayhem（随机事件）+ RandomMancer（随机掉落）+ RandomGift（随机礼物）
    /// 合并到一个插件，共用一份配置文件 RandomForge.json。
    /// </summary>
    [ApiVersion(2, 1)]
    public class RandomForge : TerrariaPlugin
    {
        public override string Name => "RandomForge";
        public override string Author
        {
            get
            {
                return "ExampleAuthor";
            }
        }
        public override string Description =>
            "随机熔炉 = 随机事件（玩家行为触发混乱）+ 随机掉落（物块/生物/宝箱/钓鱼掉落随机化）+ 随机礼物（定时给在线玩家发随机物品）。";
        public override Version Version => new Version(1, 1, 1);

        public RandomForge(Main game) : base(game) { }

        // ═══════════════════════════════════════════════
        //  全局单例（供跨模块访问）
        // ═══════════════════════════════════════════════
        public static RandomForge Instance { get; private set; }

        /// <summary>统一配置：RandomForge.json 内含三段（Mayhem/Mancer/Gift）。</summary>
        public RandomMayhemConfig MayhemConfig { get; private set; }
        /// <summary>
        /// Both config properties get new instances on every LoadConfig, so code should read the
        /// property each time instead of keeping an old reference across a reload.
        /// </summary>
        public RandomMancerConfig MancerConfig { get; private set; }

        // ═══════════════════════════════════════════════
        //  统一配置文件
        // ═══════════════════════════════════════════════
        private static readonly string ConfigPath = Path.Combine(TShock.SavePath, "RandomForge.json");
        // 列表用文件里的值替换默认值（否则默认的黑名单会在每次读取时被追加一遍）
        private static readonly JsonSerializerSettings ReadSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

        // ═══════════════════════════════════════════════
        //  生命周期
        // ═══════════════════════════════════════════════
        public override void Initialize()
        {
            // Set first so the rest of initialization and any other module can reach the plugin
            // through the static property.
            Instance = this;

            // ——— 随机事件(Mayhem) ———
            LoadConfig();
            // Reads the server's HP and MP caps, which bound the max-health and max-mana events;
            // if reading fails, the 500 and 200 field defaults stay.
            RefreshLimits();
            // Falls back to 256 slots when the player array is not allocated yet; OnMainUpdate
            // resizes the array anyway whenever its length differs from Main.player.
            int pCount = Main.player != null ? Main.player.Length : 256;
            _nextEventTime = new DateTime[pCount];
            // DateTime.MinValue means no cooldown, so every player can be rolled from the first
            // update.
            for (int i = 0; i < _nextEventTime.Length; i++) _nextEventTime[i] = DateTime.MinValue;
            _disasterCooldown = DateTime.MinValue;
            // Pools must be filled before RefreshCaches, which drops any category whose pool is
            // empty. If one builder throws, the builders after it are not reached and keep their
            // empty lists, so those categories stay disabled instead of failing at event time.
            try { BuildPools(); }
            catch (Exception ex) { Console.WriteLine("[RandomForge] 随机池构建异常(已降级，相关事件将不触发): " + ex.Message); }
            RefreshCaches();

            // Each handler subscribed here is unsubscribed in Dispose; the two lists must stay in
            // step.
            HookEvents.Terraria.Main.Update += OnMainUpdate;
            HookEvents.Terraria.WorldGen.KillTile += OnKillTile;
            HookEvents.Terraria.NPC.NPCLoot += OnNpcLoot;
            GetDataHandlers.ChestOpen += OnChestOpen;
            HookEvents.Terraria.Projectile.SetFishingCheckResults += OnSetFishingResults;
            HookEvents.Terraria.Projectile.AI_061_FishingBobber_GiveItemToPlayer += OnFishingGiveItem;
            GeneralHooks.ReloadEvent += OnReload;
            PlayerHooks.PlayerPostLogin += OnPostLogin;

            // Registered with the shared InvestPerms list under three aliases; the command does
            // nothing unless the Mayhem section is enabled.
            Commands.ChatCommands.Add(new Command(
                permissions: InvestPerms,
                cmd: CmdInvest,
                "请求投资", "touzi", "invest"
            ));

            // ——— 随机掉落(Mancer) ———
            // （Mancer 的配置已在上方 LoadConfig() 里一起读入 MancerConfig）
            RegisterMancerCommands();

            // ——— 随机礼物(Gift) ———
            StartGiftTimer();

            Console.WriteLine("[RandomForge] 已加载（v1.1.1）= 随机事件 + 随机掉落 + 随机礼物（单一配置 RandomForge.json），作者：ExampleAuthor");
        }

        /// <summary>
        /// Detaches every hook that Initialize attached and shuts down the gift timer, so a
        /// disposed plugin stops reacting to game events.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                HookEvents.Terraria.Main.Update -= OnMainUpdate;
                HookEvents.Terraria.WorldGen.KillTile -= OnKillTile;
                HookEvents.Terraria.NPC.NPCLoot -= OnNpcLoot;
                GetDataHandlers.ChestOpen -= OnChestOpen;
                HookEvents.Terraria.Projectile.SetFishingCheckResults -= OnSetFishingResults;
                HookEvents.Terraria.Projectile.AI_061_FishingBobber_GiveItemToPlayer -= OnFishingGiveItem;
                GeneralHooks.ReloadEvent -= OnReload;
                PlayerHooks.PlayerPostLogin -= OnPostLogin;
                // Stop comes before Dispose so no further Elapsed callbacks are raised; the
                // null-conditional covers the case where gifts were disabled and no timer exists.
                _giftTimer?.Stop();
                _giftTimer?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Any exception is swallowed, so the previous caps stay in place when TShock settings are
        /// unavailable.
        /// </summary>
        private void RefreshLimits()
        {
            try
            {
                _maxHp = TShock.Config.Settings.MaxHP;
                _maxMp = TShock.Config.Settings.MaxMP;
            }
            catch { }
        }

        // ═══════════════════════════════════════════════
        //  配置：单一合并文件 RandomForge.json
        // ═══════════════════════════════════════════════
        public RandomGiftPlugin.PluginConfig GiftConfig { get; private set; }

        /// <summary>
        /// Resets all three sections to defaults before reading, so a section that is missing or
        /// null in the file comes back as defaults, not as the previously loaded values.
        /// </summary>
        private void LoadConfig()
        {
            MayhemConfig = new RandomMayhemConfig();
            MancerConfig = new RandomMancerConfig();
            GiftConfig = new RandomGiftPlugin.PluginConfig();

            if (File.Exists(ConfigPath))
            {
                try
                {
                    // ReadSettings replaces default list contents with the file's lists instead of
                    // appending to them; a null or partial file leaves the matching defaults
                    // untouched.
                    var cfg = JsonConvert.DeserializeObject<RandomForgeConfig>(File.ReadAllText(ConfigPath), ReadSettings);
                    if (cfg?.Mayhem != null) MayhemConfig = cfg.Mayhem;
                    if (cfg?.Mancer != null) MancerConfig = cfg.Mancer;
                    if (cfg?.Gift != null) GiftConfig = cfg.Gift;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("[RandomForge] 配置读取失败，使用默认配置：" + ex.Message);
                    // Copy, save and message share one try, so if the backup copy fails,
                    // SaveConfig is never reached and the unreadable original is not overwritten
                    // with defaults.
                    try { File.Copy(ConfigPath, ConfigPath + ".bak", true); SaveConfig(); Console.WriteLine("[RandomForge] 原配置已备份为 RandomForge.json.bak。"); }
                    catch { Console.WriteLine("[RandomForge] 原配置备份失败，原文件保留不覆盖。"); }
                }
            }
            else
            {
                // 首次运行：尝试从旧版的三个拆分文件迁移
                MigrateIfNeeded();
                // Migration already writes the file when any old file exists; this covers a first
                // run with no old files, writing a file of defaults.
                if (!File.Exists(ConfigPath)) SaveConfig();
            }
            // Runs on every load so the drop hooks immediately use the blacklists from the file
            // that was just read.
            RebuildBlacklists();
        }

        /// <summary>
        /// 从旧版拆分配置（RandomMayhem.json / RandomMancer.json / 随机礼物.json）
        /// 合并到 RandomForge.json。只在新文件不存在时执行一次。
        /// </summary>
        private void MigrateIfNeeded()
        {
            // Three old per-feature files are read from the TShock save directory, each into its
            // own section.
            string oldMayhem = Path.Combine(TShock.SavePath, "RandomMayhem.json");
            string oldMancer = Path.Combine(TShock.SavePath, "RandomMancer.json");
            string oldGift = Path.Combine(TShock.SavePath, "随机礼物.json");
            // With none of the old files present, nothing is written here; LoadConfig then creates
            // a default file itself.
            if (!File.Exists(oldMayhem) && !File.Exists(oldMancer) && !File.Exists(oldGift)) return;

            Console.WriteLine("[RandomForge] 检测到旧版拆分配置，正在合并迁移到 RandomForge.json …");
            if (File.Exists(oldMayhem))
            {
                // The ?? keeps the default section when the old file holds a JSON null; a parse
                // failure also keeps the default and moves on to the next file.
                try { MayhemConfig = JsonConvert.DeserializeObject<RandomMayhemConfig>(File.ReadAllText(oldMayhem), ReadSettings) ?? MayhemConfig; }
                catch { Console.WriteLine("[RandomForge] RandomMayhem.json 迁移失败，保留默认。"); }
            }
            if (File.Exists(oldMancer))
            {
                try { MancerConfig = JsonConvert.DeserializeObject<RandomMancerConfig>(File.ReadAllText(oldMancer), ReadSettings) ?? MancerConfig; }
                catch { Console.WriteLine("[RandomForge] RandomMancer.json 迁移失败，保留默认。"); }
            }
            if (File.Exists(oldGift))
            {
                try { GiftConfig = JsonConvert.DeserializeObject<RandomGiftPlugin.PluginConfig>(File.ReadAllText(oldGift), ReadSettings) ?? GiftConfig; }
                catch { Console.WriteLine("[RandomForge] 随机礼物.json 迁移失败，保留默认。"); }
            }
            // Writes the merged file even if some old files failed to parse, so the next start
            // takes the normal load path and migration does not run again.
            SaveConfig();
            Console.WriteLine("[RandomForge] 迁移完成；旧的拆分配置文件仍保留在原目录，可自行删除。");
        }

        /// <summary>
        /// Always writes all three sections together, so a command that flips one toggle also
        /// persists the current in-memory state of the others. Errors are logged, not thrown, so a
        /// failed write never interrupts a command.
        /// </summary>
        private void SaveConfig()
        {
            try
            {
                var cfg = new RandomForgeConfig { Mayhem = MayhemConfig, Mancer = MancerConfig, Gift = GiftConfig };
                File.WriteAllText(ConfigPath, JsonConvert.SerializeObject(cfg, Formatting.Indented));
            }
            catch (Exception ex)
            {
                Console.WriteLine("[RandomForge] 配置保存失败：" + ex.Message);
            }
        }

        // ═══════════════════════════════════════════════
        //  缓存（Mayhem）
        // ═══════════════════════════════════════════════
        private void RefreshCaches()
        {
            _enabled = MayhemConfig != null && MayhemConfig.Plugin.Enabled;
            // Converts the percent setting to a 0–1 probability and clamps it. For example, 2.5
            // becomes 0.025, 150 becomes 1.0, and -5 becomes 0.
            _cachedChance = Math.Max(0, Math.Min(1, MayhemConfig.Probability.GlobalChancePercent / 100.0));
            // Negative cooldowns clamp to 0, meaning a player may be rolled again on the very next
            // update.
            _cachedCooldown = Math.Max(0, MayhemConfig.Probability.CooldownSeconds);

            var list = new List<(int w, Action<TSPlayer>)>();
            // A category enters the roll only if its flag is on and its weight is positive, so a
            // zero weight removes it completely instead of leaving a dead slot.
            void Add(int weight, Action<TSPlayer> action, bool cond) { if (cond && weight > 0) list.Add((weight, action)); }
            var w = MayhemConfig.Probability.Weights;
            // Spawning stays possible if any one of the four NPC pools has ids; PickSpawnId falls
            // through to whichever pools are filled.
            bool any = _enemyIds.Count + _bossIds.Count + _friendlyIds.Count + _townIds.Count > 0;
            Add(w.Spawn, DoSpawn, MayhemConfig.Plugin.SpawnEnabled && any);
            Add(w.Item, DoItem, MayhemConfig.Plugin.ItemEnabled && _itemIds.Count > 0);
            Add(w.HealthMana, DoHealthMana, MayhemConfig.Plugin.HealthManaEnabled);
            Add(w.Projectile, DoProjectile, MayhemConfig.Plugin.ProjectileEnabled && _projIds.Count > 0);
            Add(w.Buff, DoBuff, MayhemConfig.Plugin.BuffEnabled && (_buffIds.Count + _debuffIds.Count > 0));
            Add(w.Tile, DoTile, MayhemConfig.Plugin.TileEnabled && _tileWhitelist.Count > 0);
            Add(w.Disaster, DoDisaster, MayhemConfig.Plugin.DisasterEnabled);
            _weightedEvents = list.ToArray();
            // The total must equal the sum of the array's weights, because TriggerEvent draws
            // below it. For example, weights 5, 3 and 2 give a total of 10.
            _totalWeight = 0; foreach (var (wt, _) in _weightedEvents) _totalWeight += wt;
            Console.WriteLine($"[RandomForge] 随机事件权重已构建：已启用 {_weightedEvents.Length} 类事件，总权重 {_totalWeight}。");

            // Sub-event tables follow the same rule as the top table: only entries whose own allow
            // flag is on and whose weight is positive are kept, in the order given.
            _itemSubEvents = BuildSubArray<ItemSubWeights>(MayhemConfig.Item.SubWeights,
                (MayhemConfig.Item.SubWeights.Give, ItemGive, MayhemConfig.Item.AllowGive),
                (MayhemConfig.Item.SubWeights.Reduce, ItemReduce, MayhemConfig.Item.AllowReduce),
                (MayhemConfig.Item.SubWeights.ChangeStack, ItemChangeStack, MayhemConfig.Item.AllowChangeStack),
                (MayhemConfig.Item.SubWeights.ChangeId, ItemChangeId, MayhemConfig.Item.AllowChangeId),
                (MayhemConfig.Item.SubWeights.RandomPrefix, ItemRandomPrefix, MayhemConfig.Item.AllowRandomPrefix));
            _itemSubTotal = SumWeights(_itemSubEvents);

            _hmSubEvents = BuildSubArray<HealthManaSubWeights>(MayhemConfig.HealthMana.SubWeights,
                (MayhemConfig.HealthMana.SubWeights.CurrentHealth, HmCurrentHealth, MayhemConfig.HealthMana.AllowCurrentHealth),
                (MayhemConfig.HealthMana.SubWeights.CurrentMana, HmCurrentMana, MayhemConfig.HealthMana.AllowCurrentMana),
                (MayhemConfig.HealthMana.SubWeights.MaxHealth, HmMaxHealth, MayhemConfig.HealthMana.AllowMaxHealth),
                (MayhemConfig.HealthMana.SubWeights.MaxMana, HmMaxMana, MayhemConfig.HealthMana.AllowMaxMana));
            _hmSubTotal = SumWeights(_hmSubEvents);

            // Tile sub-events store an operation kind instead of a delegate, because DoTile draws
            // a separate operation for every tile it touches.
            _tileSubEvents = BuildTileSubArray<TileSubWeights>(MayhemConfig.Tile.SubWeights,
                (MayhemConfig.Tile.SubWeights.Place, TileOpType.Place, MayhemConfig.Tile.AllowPlace),
                (MayhemConfig.Tile.SubWeights.Remove, TileOpType.Remove, MayhemConfig.Tile.AllowRemove),
                (MayhemConfig.Tile.SubWeights.Replace, TileOpType.Replace, MayhemConfig.Tile.AllowReplace));
            _tileSubTotal = SumWeights(_tileSubEvents);

            // All six disaster kinds share the single Disaster.Enabled flag, so they can only be
            // toggled as a group; only their weights tell them apart.
            _disasterSubEvents = BuildSubArray<DisasterSubWeights>(MayhemConfig.Disaster.SubWeights,
                (MayhemConfig.Disaster.SubWeights.MeteorShower, DisasterMeteorShower, MayhemConfig.Disaster.Enabled),
                (MayhemConfig.Disaster.SubWeights.MeteorDrop, DisasterMeteorDrop, MayhemConfig.Disaster.Enabled),
                (MayhemConfig.Disaster.SubWeights.BoulderRain, DisasterBoulderRain, MayhemConfig.Disaster.Enabled),
                (MayhemConfig.Disaster.SubWeights.HeavyRain, DisasterHeavyRain, MayhemConfig.Disaster.Enabled),
                (MayhemConfig.Disaster.SubWeights.Blizzard, DisasterBlizzard, MayhemConfig.Disaster.Enabled),
                (MayhemConfig.Disaster.SubWeights.Sandstorm, DisasterSandstorm, MayhemConfig.Disaster.Enabled));
            _disasterSubTotal = SumWeights(_disasterSubEvents);
        }

        /// <summary>
        /// Filters the argument tuples in their given order, keeping those with a true flag and
        /// positive weight; the order matters because PickSubEvent walks cumulative weights front
        /// to back.
        /// </summary>
        private static (int w, Action<TSPlayer> a)[] BuildSubArray<T>(T src, params (int, Action<TSPlayer>, bool)[] items)
        {
            var list = new List<(int, Action<TSPlayer>)>();
            foreach (var it in items) if (it.Item3 && it.Item1 > 0) list.Add((it.Item1, it.Item2));
            return list.ToArray();
        }

        private static (int w, TileOpType a)[] BuildTileSubArray<T>(T src, params (int, TileOpType, bool)[] items)
        {
            var list = new List<(int, TileOpType)>();
            foreach (var it in items) if (it.Item3 && it.Item1 > 0) list.Add((it.Item1, it.Item2));
            return list.ToArray();
        }

        /// <summary>
        /// Recompute these totals whenever the matching array is rebuilt; a stale total would let a
        /// roll run past every entry and select nothing.
        /// </summary>
        private static int SumWeights((int w, Action<TSPlayer> a)[] arr) { int s = 0; foreach (var (w, _) in arr) s += w; return s; }
        private static int SumWeights((int w, TileOpType a)[] arr) { int s = 0; foreach (var (w, _) in arr) s += w; return s; }

        /// <summary>把 Mancer 的黑名单从 List 转成 HashSet，提高 O(1) 查找性能（运行时 Kill/掉落触发，不能算慢）。</summary>
        private void RebuildBlacklists()
        {
            // A null list in the file becomes an empty set, so the drop hooks can call Contains
            // without null checks.
            _tileBlacklist = new HashSet<int>(MancerConfig.Tile.Blacklist ?? new List<int>());
            _creatureBlacklist = new HashSet<int>(MancerConfig.Creature.Blacklist ?? new List<int>());
            _chestBlacklist = new HashSet<int>(MancerConfig.Chest.Blacklist ?? new List<int>());
            _fishBlacklist = new HashSet<int>(MancerConfig.Fish.Blacklist ?? new List<int>());
        }

        // ═══════════════════════════════════════════════
        //  运行时
        // ═══════════════════════════════════════════════
        private void OnReload(ReloadEventArgs args)
        {
            // Same order as Initialize: config, limits, pools, then caches that depend on pool
            // sizes, and finally the timer so a new interval or enable flag takes effect.
            // Per-player cooldowns and the set of already-randomized chests are kept across
            // reloads.
            LoadConfig();
            RefreshLimits();
            BuildPools();
            RefreshCaches();
            RestartGiftTimer();
            // The success message is sent only when a player is attached to the reload event.
            args.Player?.SendSuccessMessage("[RandomForge] 配置已重载（随机事件 + 随机掉落 + 随机礼物）。");
        }

        private void OnPostLogin(PlayerPostLoginEventArgs e)
        {
            // Sent on every post-login event whenever Mayhem is enabled and the message text is
            // non-empty.
            if (_enabled && !string.IsNullOrEmpty(MayhemConfig.Message.FirstLogin)) e.Player.SendInfoMessage(MayhemConfig.Message.FirstLogin);
        }

        /// <summary>
        /// Per-slot UTC time before which that player cannot trigger an event, indexed like
        /// Main.player and TShock.Players.
        /// </summary>
        private DateTime[] _nextEventTime;
        private bool _enabled = false;
        private readonly Random _rand = new Random();
        /// <summary>
        /// These starting values are overwritten by RefreshCaches during Initialize.
        /// </summary>
        private double _cachedChance = 0.01;
        private double _cachedCooldown = 300.0;
        /// <summary>
        /// Top-level event table; TriggerEvent pairs it with _totalWeight, and both are replaced
        /// together in RefreshCaches.
        /// </summary>
        private (int w, Action<TSPlayer> a)[] _weightedEvents = Array.Empty<(int, Action<TSPlayer>)>();
        private int _totalWeight = 0;
        /// <summary>
        /// One global disaster cooldown shared by all players, separate from each player's own
        /// event cooldown.
        /// </summary>
        private DateTime _disasterCooldown = DateTime.MinValue;

        // 物品子事件
        private (int w, Action<TSPlayer> a)[] _itemSubEvents = Array.Empty<(int, Action<TSPlayer>)>();
        private int _itemSubTotal = 0;
        // 生命魔力子事件
        private (int w, Action<TSPlayer> a)[] _hmSubEvents = Array.Empty<(int, Action<TSPlayer>)>();
        private int _hmSubTotal = 0;
        // 方块子事件
        private enum TileOpType { Place, Remove, Replace }
        private (int w, TileOpType a)[] _tileSubEvents = Array.Empty<(int, TileOpType)>();
        private int _tileSubTotal = 0;
        // 灾难子事件
        private (int w, Action<TSPlayer> a)[] _disasterSubEvents = Array.Empty<(int, Action<TSPlayer>)>();
        private int _disasterSubTotal = 0;

        /// <summary>
        /// Runs on every server update and, for each eligible player, decides whether to fire one
        /// random event. It returns at once when Mayhem is off or no category has a positive
        /// weight.
        /// </summary>
        private void OnMainUpdate(object sender, HookEvents.Terraria.Main.UpdateEventArgs args)
        {
            if (!_enabled || _weightedEvents == null || _weightedEvents.Length == 0) return;
            var players = Main.player;
            if (players == null) return;
            // Resizes the cooldown array when the player array length changes, copying existing
            // entries so cooldowns already running are kept.
            if (_nextEventTime == null || _nextEventTime.Length != players.Length)
            {
                var old = _nextEventTime;
                _nextEventTime = new DateTime[players.Length];
                if (old != null) for (int i = 0; i < Math.Min(old.Length, _nextEventTime.Length); i++) _nextEventTime[i] = old[i];
            }
            // One timestamp is taken for the whole pass, so all players in this update are
            // compared against the same time.
            var now = DateTime.UtcNow;
            for (int i = 0; i < players.Length; i++)
            {
                try
                {
                    var tP = players[i]; if (tP == null || !tP.active) continue;
                    // Idle players are skipped before the chance roll, so standing still neither
                    // triggers events nor uses up cooldown.
                    if (!IsPlayerActive(tP)) continue;
                    if (now < _nextEventTime[i]) continue;
                    // Rolled once per eligible update. For example, a chance of 0.01 gives on
                    // average one trigger per 100 eligible updates.
                    if (_rand.NextDouble() >= _cachedChance) continue;
                    // The cooldown is set before the TShock player check and before the event
                    // runs, so even a skipped or failing event uses up the player's cooldown.
                    _nextEventTime[i] = now.AddSeconds(_cachedCooldown);
                    var player = TShock.Players[i]; if (player == null || !player.Active) continue;
                    TriggerEvent(player);
                }
                catch (Exception e) { Console.WriteLine($"[RandomForge] 主循环异常(玩家{i}): {e.Message}"); }
            }
        }

        /// <summary>
        /// Counts a player as active if moving, mid item animation or use time, channeling, or on a
        /// rope; any one condition is enough.
        /// </summary>
        private static bool IsPlayerActive(Player p)
        {
            if (p.velocity.X != 0f || p.velocity.Y != 0f) return true;
            if (p.itemAnimation > 0) return true;
            if (p.itemTime > 0) return true;
            if (p.channel) return true;
            if (p.pulley) return true;
            return false;
        }

        /// <summary>
        /// Draws a roll in [0, total) and subtracts each weight until the roll goes negative. For
        /// example, with weights Spawn 5, Item 3, Buff 2 and a roll of 6: 6−5=1, then 1−3=−2, so
        /// Item fires.
        /// </summary>
        private void TriggerEvent(TSPlayer player)
        {
            if (_totalWeight <= 0) return;
            int roll = _rand.Next(_totalWeight);
            foreach (var (w, action) in _weightedEvents)
            {
                roll -= w;
                if (roll < 0) { action(player); return; }
            }
        }

        /// <summary>
        /// Same cumulative-weight walk for a sub-event table. A zero total, meaning every
        /// sub-option is disabled, makes the chosen category do nothing.
        /// </summary>
        private void PickSubEvent((int w, Action<TSPlayer> a)[] arr, int total, TSPlayer p)
        {
            if (total <= 0) return;
            int roll = _rand.Next(total);
            foreach (var (w, action) in arr)
            {
                roll -= w;
                if (roll < 0) { action(p); return; }
            }
        }

        // ——— 投资命令 ———
        private static readonly List<string> InvestPerms = new List<string>();

        /// <summary>
        /// Puts one fixed item with a fixed prefix into the first empty main-inventory slot,
        /// scanning slots 0 through 49, and syncs that slot to clients.
        /// </summary>
        private void CmdInvest(CommandArgs args)
        {
            var player = args.Player;
            if (MayhemConfig == null || !MayhemConfig.Plugin.Enabled) { player.SendErrorMessage("插件未启用或配置未加载。"); return; }

            var inv = player.TPlayer.inventory;
            int slot = -1;
            // A null entry or type 0 counts as empty; the first match wins, so the item goes into
            // the lowest free slot.
            for (int i = 0; i <= 49; i++) if (inv[i] == null || inv[i].type == 0) { slot = i; break; }
            if (slot < 0) { player.SendErrorMessage(MayhemConfig.Message.InvestFull); return; }

            var item = new Item();
            item.SetDefaults(3509);
            item.Prefix(15);
            item.stack = 1;
            inv[slot] = item;
            SyncSlot(player, slot);
            player.SendSuccessMessage(MayhemConfig.Message.InvestSuccess);
        }

        // ═══════════════════════════════════════════════
        //  生物池 (Mayhem)
        // ═══════════════════════════════════════════════
        private List<int> _enemyIds = new List<int>();
        private List<int> _bossIds = new List<int>();
        private List<int> _friendlyIds = new List<int>();
        private List<int> _townIds = new List<int>();

        private void BuildPools()
        {
            BuildNpcPools();
            BuildItemPool();
            BuildProjPool();
            BuildBuffPool();
            BuildTilePool();
        }

        /// <summary>
        /// Probes every NPC id from 1 to NPCID.Count−1 and sorts it into one pool. The order is
        /// boss first, then town, then friendly, and anything else counts as an enemy.
        /// </summary>
        private void BuildNpcPools()
        {
            _enemyIds = new List<int>(); _bossIds = new List<int>(); _friendlyIds = new List<int>(); _townIds = new List<int>();
            var bl = new HashSet<int>(MayhemConfig.Spawn.Blacklist ?? new List<int>());
            for (int id = 1; id < NPCID.Count; id++)
            {
                if (bl.Contains(id)) continue;
                try
                {
                    var npc = new NPC(); npc.SetDefaults(id);
                    // Skips ids whose SetDefaults result carries a different netID, so only ids
                    // that stand for themselves enter the pools; ids that throw are also skipped.
                    if (npc.netID != id) continue;
                    if (npc.boss) _bossIds.Add(id);
                    else if (npc.townNPC) _townIds.Add(id);
                    else if (npc.friendly) _friendlyIds.Add(id);
                    else _enemyIds.Add(id);
                }
                catch { }
            }
        }

        // ═══════════════════════════════════════════════
        //  物品池 (Mayhem)
        // ═══════════════════════════════════════════════
        private List<int> _itemIds = new List<int>();
        /// <summary>
        /// Holds null for items with empty names, so ItemName falls back to the numbered label for
        /// them.
        /// </summary>
        private Dictionary<int, string> _itemNameCache = new Dictionary<int, string>();
        private List<int> _slotScratch = new List<int>(); // 物品减少时复用的插槽扫描缓冲（避免每次事件新建List）

        /// <summary>
        /// Keeps only item ids whose SetDefaults gives back the same positive type, and caches
        /// their names for the event messages.
        /// </summary>
        private void BuildItemPool()
        {
            _itemIds = new List<int>(); _itemNameCache = new Dictionary<int, string>();
            var bl = new HashSet<int>(MayhemConfig.Item.Blacklist ?? new List<int>());
            for (int id = 1; id < ItemID.Count; id++)
            {
                if (bl.Contains(id)) continue;
                try
                {
                    var item = new Item(); item.SetDefaults(id);
                    if (item.type == id && item.type > 0)
                    {
                        _itemIds.Add(id);
                        _itemNameCache[id] = string.IsNullOrEmpty(item.Name) ? null : item.Name;
                    }
                }
                catch { }
            }
        }

        // ═══════════════════════════════════════════════
        //  弹幕池 (Mayhem)
        // ═══════════════════════════════════════════════
        private List<int> _projIds = new List<int>();

        /// <summary>
        /// Applies the blacklist first; a non-empty whitelist then narrows the pool to its members.
        /// For example, whitelist [10,20] with blacklist [20] gives [10].
        /// </summary>
        private void BuildProjPool()
        {
            _projIds = new List<int>();
            var bl = new HashSet<int>(MayhemConfig.Projectile.Blacklist ?? new List<int>());
            var wl = MayhemConfig.Projectile.Whitelist ?? new List<int>();
            bool hasWhitelist = wl.Count > 0;
            var wlSet = new HashSet<int>(wl);
            for (int id = 1; id < ProjectileID.Count; id++)
            {
                if (bl.Contains(id)) continue;
                if (hasWhitelist && !wlSet.Contains(id)) continue;
                _projIds.Add(id);
            }
        }

        // ═══════════════════════════════════════════════
        //  Buff池 (Mayhem)
        // ═══════════════════════════════════════════════
        private List<int> _buffIds = new List<int>();
        private List<int> _debuffIds = new List<int>();

        /// <summary>
        /// Sorts every non-blacklisted buff id by the game's debuff table, so DoBuff can choose
        /// between helpful and harmful effects.
        /// </summary>
        private void BuildBuffPool()
        {
            _buffIds = new List<int>(); _debuffIds = new List<int>();
            var bl = new HashSet<int>(MayhemConfig.Buff.Blacklist ?? new List<int>());
            for (int id = 1; id < BuffID.Count; id++)
            {
                if (bl.Contains(id)) continue;
                if (Main.debuff[id]) _debuffIds.Add(id);
                else _buffIds.Add(id);
            }
        }

        // ═══════════════════════════════════════════════
        //  方块池 (Mayhem)
        // ═══════════════════════════════════════════════
        private List<int> _tileWhitelist = new List<int>();

        /// <summary>
        /// Uses the whitelist minus the blacklist; an empty whitelist means ids 1 to 200 minus the
        /// blacklist. Whitelist entries are not deduplicated, so a repeated id is picked
        /// proportionally more often.
        /// </summary>
        private void BuildTilePool()
        {
            var wl = MayhemConfig.Tile.Whitelist ?? new List<int>();
            var bl = new HashSet<int>(MayhemConfig.Tile.Blacklist ?? new List<int>());
            _tileWhitelist = new List<int>();
            if (wl.Count > 0) { foreach (var id in wl) if (!bl.Contains(id)) _tileWhitelist.Add(id); }
            else { for (int id = 1; id <= 200; id++) if (!bl.Contains(id)) _tileWhitelist.Add(id); }
        }

        // ═══════════════════════════════════════════════
        //  工具 (Mayhem)
        // ═══════════════════════════════════════════════
        private int RandFrom(List<int> pool)
        {
            if (pool == null || pool.Count == 0) return -1;
            return pool[_rand.Next(pool.Count)];
        }

        /// <summary>
        /// Sends the slot's current type, stack and prefix to all clients. An empty slot is sent as
        /// zeros, and an out-of-range index is ignored.
        /// </summary>
        private void SyncSlot(TSPlayer p, int slot)
        {
            if (slot < 0 || slot >= p.TPlayer.inventory.Length) return;
            var it = p.TPlayer.inventory[slot];
            int type = it?.type ?? 0; int stack = it?.stack ?? 0; int prefix = it?.prefix ?? 0;
            NetMessage.SendData(MessageID.SyncEquipment, -1, -1, Terraria.Localization.NetworkText.Empty, p.Index, slot, type, stack, prefix);
        }

        /// <summary>
        /// Called after statLife or statLifeMax changes so clients see the new values.
        /// </summary>
        private void SyncLife(TSPlayer p)
        {
            NetMessage.SendData(16, -1, -1, Terraria.Localization.NetworkText.Empty, p.Index);
        }

        /// <summary>
        /// Called after statMana or statManaMax changes so clients see the new values.
        /// </summary>
        private void SyncMana(TSPlayer p)
        {
            NetMessage.SendData(42, -1, -1, Terraria.Localization.NetworkText.Empty, p.Index);
        }

        private void Broadcast(string msg) { TSPlayer.All.SendInfoMessage(msg); }

        // ═══════════════════════════════════════════════
        //  事件1：刷怪 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoSpawn(TSPlayer player)
        {
            var cfg = MayhemConfig.Spawn;
            int count = _rand.Next(cfg.MinCount, cfg.MaxCount + 1);
            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                int npcId = PickSpawnId(cfg);
                if (npcId <= 0) continue;
                int dist = _rand.Next(cfg.MinDistance, cfg.MaxDistance + 1);
                double angle = _rand.NextDouble() * Math.PI * 2;
                int tx = (int)(player.TPlayer.Center.X / 16);
                int ty = (int)(player.TPlayer.Center.Y / 16);
                // Offsets are computed in tiles and then turned back into pixels. For example, a
                // player at tile (100,50) with distance 20 and angle 0 gives tile (120,50), which
                // is pixel (1920,800).
                int wx = tx + (int)(Math.Cos(angle) * dist);
                int wy = ty + (int)(Math.Sin(angle) * dist);
                int npcIdx = NPC.NewNPC(new EntitySource_SpawnNPC(), wx * 16, wy * 16, npcId);
                if (npcIdx >= 0 && npcIdx < Main.npc.Length) { Main.npc[npcIdx].target = player.Index; spawned++; }
            }
            if (spawned > 0 && MayhemConfig.Message.EventHint)
                player.SendInfoMessage($"⚠ 有东西在你附近出现了！（{spawned} 个生物）");
        }

        /// <summary>
        /// One 0–100 roll is checked against stacked percentages. For example, with Boss 2,
        /// Friendly 10 and Npc 5: a roll of 1.5 picks a boss, 8 gives r2=6 and picks friendly, 14
        /// gives r2=12 and then 2, picking a town NPC, and 50 picks an enemy.
        /// </summary>
        private int PickSpawnId(SpawnSection cfg)
        {
            double roll = _rand.NextDouble() * 100;
            // When a pool is empty, the same roll falls through to the next check. For example,
            // 1.5 with no bosses gives r2=−0.5, which then picks friendly.
            if (roll < cfg.BossChancePercent && _bossIds.Count > 0) return RandFrom(_bossIds);
            double r2 = roll - cfg.BossChancePercent;
            if (r2 < cfg.FriendlyChancePercent && _friendlyIds.Count > 0) return RandFrom(_friendlyIds);
            if (r2 - cfg.FriendlyChancePercent < cfg.NpcChancePercent && _townIds.Count > 0) return RandFrom(_townIds);
            return RandFrom(_enemyIds);
        }

        // ═══════════════════════════════════════════════
        //  事件2：物品 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoItem(TSPlayer player)
        {
            PickSubEvent(_itemSubEvents, _itemSubTotal, player);
        }

        /// <summary>
        /// Gives a random pooled item, optionally rerolls the prefix of one matching stack, and
        /// reports it. Nothing happens if the item pool is empty.
        /// </summary>
        private void ItemGive(TSPlayer p)
        {
            int itemId = RandFrom(_itemIds);
            if (itemId <= 0) return;
            // The upper bound is exclusive and at least 2. For example, MaxStack 50 gives 1 to 49,
            // MaxStack 500 is capped to 1 to 99, and MaxStack 1 gives exactly 1.
            int stack = _rand.Next(1, Math.Max(2, Math.Min(100, MayhemConfig.Item.MaxStack)));
            p.TPlayer.QuickSpawnItem(new EntitySource_Parent(p.TPlayer), itemId, stack);
            if (MayhemConfig.Item.AllowRandomPrefix)
            {
                var inv = p.TPlayer.inventory;
                // Only the first slot holding this type with no prefix is touched, and the loop
                // stops there whether or not the item can take a prefix; if the spawned item did
                // not land in slots 0–49, nothing is rerolled.
                for (int i = 0; i <= 49; i++) if (inv[i] != null && inv[i].type == itemId && inv[i].prefix == 0)
                    { if (inv[i].CanHavePrefixes()) { inv[i].Prefix(-1); SyncSlot(p, i); } break; }
            }
            p.SendInfoMessage($"🎁 你凭空获得了 {ItemName(itemId)} x{stack}！");
        }

        /// <summary>
        /// Cuts the stack in a random occupied slot, or empties it. The shared scratch list is
        /// cleared first because every item sub-event reuses it.
        /// </summary>
        private void ItemReduce(TSPlayer p)
        {
            var inv = p.TPlayer.inventory;
            var slots = _slotScratch; slots.Clear();
            for (int i = 0; i <= 49; i++) if (inv[i] != null && inv[i].type > 0) slots.Add(i);
            if (slots.Count == 0) return;
            int slot = slots[_rand.Next(slots.Count)];
            // The reduction is 1 to stack/2. For example, a stack of 10 gives Next(1,6), so 1 to
            // 5. A stack of 1 gives 1, which equals the stack, so the slot is cleared.
            var item = inv[slot]; int reduce = _rand.Next(1, Math.Max(2, item.stack / 2 + 1));
            // On top of that, there is a flat 30% chance to clear the whole slot whatever the
            // stack size. The message still reads the old item's type, because the local reference
            // is kept.
            if (_rand.NextDouble() < 0.3 || reduce >= item.stack) { inv[slot] = new Item(); SyncSlot(p, slot); }
            else { item.stack -= reduce; SyncSlot(p, slot); }
            p.SendInfoMessage($"📉 你的 {ItemName(item.type)} 减少了……");
        }

        private void ItemChangeStack(TSPlayer p)
        {
            var inv = p.TPlayer.inventory;
            var slots = _slotScratch; slots.Clear();
            for (int i = 0; i <= 49; i++) if (inv[i] != null && inv[i].type > 0) slots.Add(i);
            if (slots.Count == 0) return;
            int slot = slots[_rand.Next(slots.Count)];
            var item = inv[slot];
            // The new stack is bounded by both the config cap and the item's own maximum. For
            // example, a config MaxStack of 999 on an item with maxStack 30 gives 1 to 30.
            int maxAllowed = Math.Min(MayhemConfig.Item.MaxStack, item.maxStack > 0 ? item.maxStack : MayhemConfig.Item.MaxStack);
            int newStack = _rand.Next(1, maxAllowed + 1); item.stack = newStack;
            SyncSlot(p, slot);
            p.SendInfoMessage($"🔢 你的 {ItemName(item.type)} 数量变成了 {newStack}！");
        }

        /// <summary>
        /// Turns a random occupied slot into a random pooled item, keeping as much of the old stack
        /// size as the new item allows.
        /// </summary>
        private void ItemChangeId(TSPlayer p)
        {
            var inv = p.TPlayer.inventory;
            var slots = _slotScratch; slots.Clear();
            for (int i = 0; i <= 49; i++) if (inv[i] != null && inv[i].type > 0) slots.Add(i);
            if (slots.Count == 0) return;
            int slot = slots[_rand.Next(slots.Count)];
            // The stack is saved first because SetDefaults resets the Item object in place.
            var item = inv[slot]; int savedStack = item.stack;
            int newId = RandFrom(_itemIds);
            if (newId <= 0) return;
            item.SetDefaults(newId);
            int maxStack = Math.Min(MayhemConfig.Item.MaxStack, item.maxStack > 0 ? item.maxStack : MayhemConfig.Item.MaxStack);
            // For example, 200 torches changed into an item that stacks to 30, with a higher
            // config cap, leaves 30; a non-stacking item leaves 1.
            item.stack = Math.Min(savedStack, maxStack);
            if (item.CanHavePrefixes() && MayhemConfig.Item.AllowRandomPrefix) item.Prefix(-1);
            SyncSlot(p, slot);
            p.SendInfoMessage($"🔄 你的物品变成了 {ItemName(newId)}！");
        }

        /// <summary>
        /// Only slots whose item can take a prefix are candidates, so an inventory without such
        /// items makes this event do nothing.
        /// </summary>
        private void ItemRandomPrefix(TSPlayer p)
        {
            var inv = p.TPlayer.inventory;
            var slots = _slotScratch; slots.Clear();
            for (int i = 0; i <= 49; i++) if (inv[i] != null && inv[i].type > 0 && inv[i].CanHavePrefixes()) slots.Add(i);
            if (slots.Count == 0) return;
            int slot = slots[_rand.Next(slots.Count)];
            var item = inv[slot];
            item.Prefix(-1);
            SyncSlot(p, slot);
            p.SendInfoMessage($"✨ 你的 {ItemName(item.type)} 的修饰词改变了！");
        }

        // ═══════════════════════════════════════════════
        //  事件3：生命魔力 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoHealthMana(TSPlayer player)
        {
            PickSubEvent(_hmSubEvents, _hmSubTotal, player);
        }

        /// <summary>
        /// The change is the current life divided by Denominator, with a minimum of 1. For example,
        /// life 400 with Denominator 10 gives 40. A Denominator of zero throws, and the update loop
        /// catches and logs it.
        /// </summary>
        private void HmCurrentHealth(TSPlayer p)
        {
            var cfg = MayhemConfig.HealthMana;
            int change = Math.Max(1, p.TPlayer.statLife / cfg.Denominator);
            if (_rand.Next(2) == 0)
            {
                // Healing is capped at statLifeMax and never exceeds the current maximum.
                p.TPlayer.statLife = Math.Min(p.TPlayer.statLifeMax, p.TPlayer.statLife + change);
                p.SendInfoMessage($"💗 你的生命恢复了 {change}！");
            }
            else
            {
                // With Lethal set, damage goes through DamagePlayer and can kill; otherwise life
                // is set directly with a floor of 1.
                if (cfg.Lethal) p.DamagePlayer(change);
                else { p.TPlayer.statLife = Math.Max(1, p.TPlayer.statLife - change); p.SendInfoMessage($"💔 你失去了 {change} 点生命！"); }
            }
            SyncLife(p);
        }

        private void HmCurrentMana(TSPlayer p)
        {
            var cfg = MayhemConfig.HealthMana;
            // Same scaling as health: mana 200 with Denominator 10 gives 20. The loss branch
            // floors mana at 0 instead of 1.
            int change = Math.Max(1, p.TPlayer.statMana / cfg.Denominator);
            if (_rand.Next(2) == 0)
            {
                p.TPlayer.statMana = Math.Min(p.TPlayer.statManaMax, p.TPlayer.statMana + change);
                p.SendInfoMessage($"🔵 你的魔力恢复了 {change}！");
            }
            else
            {
                p.TPlayer.statMana = Math.Max(0, p.TPlayer.statMana - change);
                p.SendInfoMessage($"🔵 你失去了 {change} 点魔力！");
            }
            SyncMana(p);
        }

        private int _maxHp = 500;
        private int _maxMp = 200;

        /// <summary>
        /// Moves the maximum life by a random multiple of MaxChangeStep, either up or down, and
        /// keeps the result between 1 and the server cap.
        /// </summary>
        private void HmMaxHealth(TSPlayer p)
        {
            var cfg = MayhemConfig.HealthMana;
            int step = Math.Max(1, cfg.MaxChangeStep);
            // For example, Min 20, Max 100 and step 20 give Next(1,6)×20, so 20 to 100 in steps of
            // 20; bounds that are not multiples of the step are rounded down by integer division.
            int rawChange = _rand.Next(cfg.MaxChangeMin / step, cfg.MaxChangeMax / step + 1) * step;
            if (_rand.Next(2) == 0) rawChange = -rawChange;
            int newHp = Math.Max(1, Math.Min(_maxHp, p.TPlayer.statLifeMax + rawChange));
            p.TPlayer.statLifeMax = newHp;
            // Current life is pulled down whenever it now exceeds the lowered maximum.
            if (p.TPlayer.statLife > newHp) p.TPlayer.statLife = newHp;
            p.SendInfoMessage($"❤ 你的生命上限变成了 {newHp}！");
            SyncLife(p);
        }

        private void HmMaxMana(TSPlayer p)
        {
            var cfg = MayhemConfig.HealthMana;
            int step = Math.Max(1, cfg.MaxChangeStep);
            int rawChange = _rand.Next(cfg.MaxChangeMin / step, cfg.MaxChangeMax / step + 1) * step;
            if (_rand.Next(2) == 0) rawChange = -rawChange;
            // Same stepping as max health, clamped to 1 through the server's MaxMP setting, with
            // current mana cut down to fit.
            int newMp = Math.Max(1, Math.Min(_maxMp, p.TPlayer.statManaMax + rawChange));
            p.TPlayer.statManaMax = newMp;
            if (p.TPlayer.statMana > newMp) p.TPlayer.statMana = newMp;
            p.SendInfoMessage($"💙 你的魔力上限变成了 {newMp}！");
            SyncMana(p);
        }

        // ═══════════════════════════════════════════════
        //  事件4：弹幕 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoProjectile(TSPlayer player)
        {
            var cfg = MayhemConfig.Projectile;
            int count = _rand.Next(cfg.MinCount, cfg.MaxCount + 1);
            int spawned = 0;
            for (int i = 0; i < count; i++)
            {
                int projId = RandFrom(_projIds); if (projId <= 0) continue;
                double angle = _rand.NextDouble() * Math.PI * 2;
                float dist = _rand.Next(40, 220);
                float sx = player.TPlayer.Center.X + (float)(Math.Cos(angle) * dist);
                float sy = player.TPlayer.Center.Y + (float)(Math.Sin(angle) * dist);
                // Speed 3 to 9, damage 10 to 59 and knockback 3; the triggering player is set as
                // owner.
                float speed = _rand.Next(3, 10);
                float vx = (float)(Math.Cos(angle) * speed);
                float vy = (float)(Math.Sin(angle) * speed);
                int damage = _rand.Next(10, 60);
                int idx = Projectile.NewProjectile(new EntitySource_Parent(player.TPlayer), sx, sy, vx, vy, projId, damage, 3f, player.Index);
                if (idx >= 0) spawned++;
            }
            if (spawned > 0 && MayhemConfig.Message.EventHint)
                player.SendInfoMessage($"☄ 周围突然飞来了 {spawned} 发弹幕！");
        }

        // ═══════════════════════════════════════════════
        //  事件5：Buff (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoBuff(TSPlayer player)
        {
            var cfg = MayhemConfig.Buff;
            int count = _rand.Next(1, Math.Min(cfg.MaxCount, 3) + 1);
            int durationTicks = _rand.Next(cfg.MinDurationSec, cfg.MaxDurationSec + 1) * 60;
            for (int i = 0; i < count; i++)
            {
                int buffId = -1;
                // A coin flip prefers buff or debuff. If the preferred kind is disallowed or its
                // pool is empty, the other allowed kind is used, and when neither is available no
                // effect is applied.
                bool tryBuff = _rand.Next(2) == 0;
                if (tryBuff && cfg.AllowBuff && _buffIds.Count > 0) buffId = RandFrom(_buffIds);
                else if (!tryBuff && cfg.AllowDebuff && _debuffIds.Count > 0) buffId = RandFrom(_debuffIds);
                else if (cfg.AllowBuff && _buffIds.Count > 0) buffId = RandFrom(_buffIds);
                else if (cfg.AllowDebuff && _debuffIds.Count > 0) buffId = RandFrom(_debuffIds);
                // The buff packet is sent only to the affected player's client, which is passed as
                // the remote client.
                if (buffId > 0) { player.TPlayer.AddBuff(buffId, durationTicks, false); NetMessage.SendData(55, player.Index, -1, Terraria.Localization.NetworkText.Empty, player.Index, buffId, durationTicks); }
            }
            if (count > 0 && MayhemConfig.Message.EventHint)
                player.SendInfoMessage($"🌟 你获得了 {count} 个随机增益/减益效果！");
        }

        // ═══════════════════════════════════════════════
        //  事件6：方块 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoTile(TSPlayer player)
        {
            var cfg = MayhemConfig.Tile;
            if (_tileWhitelist.Count == 0) return;
            int radius = _rand.Next(cfg.MinRadius, cfg.MaxRadius + 1);
            int ops = _rand.Next(cfg.MinCount, cfg.MaxCount + 1);
            int cx = (int)(player.TPlayer.Center.X / 16);
            int cy = (int)(player.TPlayer.Center.Y / 16);
            int changed = 0;
            for (int i = 0; i < ops; i++)
            {
                int dx = _rand.Next(-radius, radius + 1);
                int dy = _rand.Next(-radius, radius + 1);
                int wx = cx + dx; int wy = cy + dy;
                // Tiles within 10 of any world edge are skipped, so edits never touch border rows
                // or columns.
                if (wx < 10 || wx > Main.maxTilesX - 10 || wy < 10 || wy > Main.maxTilesY - 10) continue;
                if (_tileSubTotal <= 0) continue;
                int roll = _rand.Next(_tileSubTotal);
                TileOpType op = TileOpType.Place;
                // Draws one operation per tile from the tile weights; Place is the default if the
                // walk finds no match.
                foreach (var (w, a) in _tileSubEvents) { roll -= w; if (roll < 0) { op = a; break; } }
                switch (op)
                {
                    case TileOpType.Place: if (TilePlace(wx, wy, cfg)) changed++; break;
                    case TileOpType.Remove: if (TileRemove(wx, wy, cfg)) changed++; break;
                    case TileOpType.Replace:
                        // Replace counts as a change only when both the removal and the new
                        // placement succeed; a removal followed by a failed placement leaves an
                        // empty tile.
                        if (TileRemove(wx, wy, cfg)) { if (TilePlace(wx, wy, cfg)) changed++; }
                        break;
                }
            }
            if (changed > 0 && MayhemConfig.Message.EventHint)
                player.SendInfoMessage($"🧱 你周围 {changed} 个方块发生了变化！");
        }

        /// <summary>
        /// Places only into empty tiles and judges success by whether the tile is active
        /// afterwards; a one-tile square is then sent to all clients.
        /// </summary>
        private bool TilePlace(int x, int y, TileSection cfg)
        {
            var tile = Main.tile[x, y]; if (tile == null) return false;
            if (tile.active()) return false;
            int tileId = RandFrom(_tileWhitelist); if (tileId <= 0) return false;
            try { WorldGen.PlaceTile(x, y, tileId, false, false, -1, 0); if (Main.tile[x, y].active()) { NetMessage.SendTileSquare(-1, x, y, 1); return true; } } catch { }
            return false;
        }

        private bool TileRemove(int x, int y, TileSection cfg)
        {
            var tile = Main.tile[x, y]; if (tile == null || !tile.active()) return false;
            // KillTile's fifth argument suppresses the item drop, so OnKillTile sees noItem and
            // adds no random Mancer drop either.
            try { WorldGen.KillTile(x, y, false, false, true); if (!Main.tile[x, y].active()) { NetMessage.SendTileSquare(-1, x, y, 1); return true; } } catch { }
            return false;
        }

        // ═══════════════════════════════════════════════
        //  事件7：灾难 (Mayhem)
        // ═══════════════════════════════════════════════
        private void DoDisaster(TSPlayer player)
        {
            if (_disasterSubTotal <= 0) return;
            var now = DateTime.UtcNow;
            if (now < _disasterCooldown) return;
            _disasterCooldown = now.AddSeconds(MayhemConfig.Disaster.CooldownSeconds);
            PickSubEvent(_disasterSubEvents, _disasterSubTotal, player);
        }

        private void DisasterMeteorShower(TSPlayer p)
        {
            try
            {
                WorldGen.StartMeteorShower();
                Broadcast("☄ 天降流星雨！流星正在坠落……注意躲避！");
            }
            catch { Broadcast("☄ 流星雨降临失败（可能已在进行中）。"); }
        }

        /// <summary>
        /// Tries MeteorCount drops, with a minimum of one, and counts only those the world
        /// generator reports as successful; no message is sent if all fail.
        /// </summary>
        private void DisasterMeteorDrop(TSPlayer p)
        {
            int count = Math.Max(1, MayhemConfig.Disaster.MeteorCount);
            int dropped = 0;
            for (int ti = 0; ti < count; ti++)
            {
                try
                {
                    if (WorldGen.dropMeteor(false)) dropped++;
                }
                catch { }
            }
            if (dropped > 0) Broadcast($"💥 {dropped} 颗陨石坠落在了世界上！");
        }

        /// <summary>
        /// Hits every active player, not only the one who triggered the event. For each, it spawns
        /// count boulders about 600 pixels above with a downward speed of 8, damage 80 and
        /// knockback 10. For example, count 5 with 3 players online gives up to 15.
        /// </summary>
        private void DisasterBoulderRain(TSPlayer p)
        {
            int count = Math.Max(1, MayhemConfig.Disaster.BoulderCount);
            int spawned = 0;
            foreach (TSPlayer pp in TShock.Players)
            {
                if (pp == null || !pp.Active) continue;
                var player = pp.TPlayer;
                float px = player.Center.X;
                float py = player.Center.Y - 600;
                for (int i = 0; i < count; i++)
                {
                    float sx = px + _rand.Next(-200, 200);
                    float sy = py + _rand.Next(-100, 50);
                    int[] boulders = { 99, 1013, 1021, 1053, 1054 };
                    int type = boulders[_rand.Next(boulders.Length)];
                    int idx = Projectile.NewProjectile(new EntitySource_Parent(player), sx, sy, 0, 8, type, 80, 10f, pp.Index);
                    if (idx >= 0) spawned++;
                }
            }
            if (spawned > 0) Broadcast($"🪨 巨石雨！{spawned} 块巨石从天而降，快找掩体！");
        }

        private void DisasterHeavyRain(TSPlayer p)
        {
            try
            {
                int durationSec = MayhemConfig.Disaster.HeavyRainDurationSec;
                Main.StartRain(false, 1.3f);
                // Rain time is only ever raised, never shortened; the duration in seconds times 60
                // gives ticks.
                if (Main.rainTime < durationSec * 60) Main.rainTime = durationSec * 60;
                Broadcast($"🌧 暴雨降临！预计持续 {durationSec} 秒。");
            }
            catch { Broadcast("🌧 暴雨降临失败。"); }
        }

        private void DisasterBlizzard(TSPlayer p)
        {
            try
            {
                int durationSec = MayhemConfig.Disaster.BlizzardDurationSec;
                Main.StartRain(false, 1.8f);
                if (Main.rainTime < durationSec * 60) Main.rainTime = durationSec * 60;
                // A blizzard is heavier rain plus a strong wind whose direction comes from a coin
                // flip.
                Main.windSpeedTarget = _rand.Next(2) == 0 ? 0.8f : -0.8f;
                Broadcast($"❄ 暴雪来袭！预计持续 {durationSec} 秒，请注意保暖！");
            }
            catch { Broadcast("❄ 暴雪降临失败。"); }
        }

        private void DisasterSandstorm(TSPlayer p)
        {
            try
            {
                Main.windSpeedTarget = _rand.Next(2) == 0 ? 1.2f : -1.2f;
                // Sets the sandstorm flag through reflection, and sets sandstormTime to 7200 only
                // if the flag field exists; if the field is missing, only the wind changes.
                var f = typeof(Main).GetField("sandstormHappening", BindingFlags.Public | BindingFlags.Static);
                if (f != null)
                {
                    f.SetValue(null, true);
                    var t = typeof(Main).GetField("sandstormTime", BindingFlags.Public | BindingFlags.Static);
                    if (t != null) t.SetValue(null, 7200);
                }
                Broadcast("🏜 沙尘暴来袭！狂风呼啸，能见度骤降……");
            }
            catch { Broadcast("🏜 沙尘暴降临失败。"); }
        }

        // ═══════════════════════════════════════════════
        //  工具
        // ═══════════════════════════════════════════════
        private string ItemName(int id)
        {
            if (_itemNameCache.TryGetValue(id, out string cached) && !string.IsNullOrEmpty(cached))
                return cached;
            return $"物品#{id}";
        }

        // ═══════════════════════════════════════════════
        //  随机礼物 (Gift)
        // ═══════════════════════════════════════════════
        private System.Timers.Timer _giftTimer;

        /// <summary>
        /// Always stops and disposes the current timer first, so repeated calls never leave two
        /// timers running. No timer is created when gifts are disabled or the interval is zero or
        /// negative.
        /// </summary>
        private void StartGiftTimer()
        {
            _giftTimer?.Stop();
            _giftTimer?.Dispose();
            _giftTimer = null;

            if (GiftConfig == null || !GiftConfig.Enable) return;
            if (GiftConfig.IntervalMinutes <= 0) return;

            // Minutes become milliseconds: 5 minutes gives 300000 ms.
            int ms = GiftConfig.IntervalMinutes * 60 * 1000;
            _giftTimer = new System.Timers.Timer(ms);
            _giftTimer.Elapsed += OnGiftTimerElapsed;
            _giftTimer.AutoReset = true;
            _giftTimer.Start();
        }

        private void RestartGiftTimer()
        {
            StartGiftTimer();
        }

        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so the handout is queued to the game's main
        /// thread before it touches players or items.
        /// </summary>
        private void OnGiftTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Main.QueueMainThreadAction(() =>
            {
                // Enable is checked again because a reload between the timer firing and the queued
                // action may have disabled gifts.
                if (GiftConfig == null || !GiftConfig.Enable) return;

                foreach (var ply in TShock.Players)
                {
                    try
                    {
                        if (ply == null || !ply.IsLoggedIn) continue;

                        // This draw uses Main.rand and ignores every blacklist and the coin
                        // setting; the Item built below is only used to get the name for the
                        // message.
                        int randomItemType = Main.rand.Next(1, 6145); // 物品ID范围1-6144
                        var item = new Item();
                        item.SetDefaults(randomItemType);
                        ply.GiveItem(randomItemType, GiftConfig.ItemCount);
                        ply.SendSuccessMessage(
                            $"{GiftConfig.Message} [{item.Name}] x{GiftConfig.ItemCount}"
                        );
                    }
                    catch (Exception ex) { Console.WriteLine("[RandomForge] 随机礼物发放异常(玩家已跳过): " + ex.Message); }
                }
            });
        }

        // ═══════════════════════════════════════════════
        //  随机掉落 (Mancer)
        //  tile/creature/chest/fish 掉落概率可在 RandomForge.json 的 Mancer 段里调
        // ═══════════════════════════════════════════════
        private void OnKillTile(object sender, HookEvents.Terraria.WorldGen.KillTileEventArgs e)
        {
            try
            {
                if (!MancerConfig.Tile.Enabled) return;
                if (!e.ContinueExecution) return; // 前置 handler 已被取消，别插手
                // Kills that would not drop anything anyway, such as failed hits or effect-only
                // breaks, are left alone.
                if (e.fail || e.effectOnly || e.noItem) return; // 本就不掉落，无需处理

                if (MancerConfig.Tile.BlockOriginal)
                {
                    e.noItem = true;
                    e.ContinueExecution = false;
                    // Vanilla execution is stopped and the original method is called directly with
                    // noItem set, so the tile is still destroyed but drops nothing; the random
                    // drop then stands in for it.
                    e.OriginalMethod(e.i, e.j, e.fail, e.effectOnly, true);
                    // Chance is a 0–1 fraction compared with NextDouble, unlike the Mayhem percent
                    // setting; for example, 0.25 drops on about one break in four.
                    if (_rand.NextDouble() < MancerConfig.Tile.Chance)
                        SpawnRandomItemAt(e.i, e.j, _tileBlacklist);
                }
                else
                {
                    if (_rand.NextDouble() < MancerConfig.Tile.Chance)
                        SpawnRandomItemAt(e.i, e.j, _tileBlacklist);
                }
            }
            catch (Exception ex) { Console.WriteLine("[RandomForge] OnKillTile 异常(已忽略，保留原版掉落): " + ex.Message); try { e.ContinueExecution = true; } catch { } }
        }

        /// <summary>
        /// Adds a random item drop to NPC deaths; bosses always keep their vanilla loot whatever
        /// BlockOriginal says.
        /// </summary>
        private void OnNpcLoot(Terraria.NPC npc, HookEvents.Terraria.NPC.NPCLootEventArgs args)
        {
            try
            {
                if (!MancerConfig.Creature.Enabled) return;
                if (npc == null || !npc.active) return;

                // Boss 保护
                if (npc.boss)
                {
                    if (_rand.NextDouble() < MancerConfig.Creature.Chance)
                        SpawnRandomItemAtNpc(npc, _creatureBlacklist);
                    return;
                }

                if (MancerConfig.Creature.BlockOriginal)
                {
                    // For non-boss NPCs with BlockOriginal set, vanilla loot is cancelled, so the
                    // only possible drop is the random one, rolled with Chance.
                    args.ContinueExecution = false;
                    if (_rand.NextDouble() < MancerConfig.Creature.Chance)
                        SpawnRandomItemAtNpc(npc, _creatureBlacklist);
                }
                else
                {
                    if (_rand.NextDouble() < MancerConfig.Creature.Chance)
                        SpawnRandomItemAtNpc(npc, _creatureBlacklist);
                }
            }
            catch (Exception ex) { Console.WriteLine("[RandomForge] OnNpcLoot 异常(已忽略，保留原版掉落): " + ex.Message); try { args.ContinueExecution = true; } catch { } }
        }

        /// <summary>
        /// Randomizes a chest's contents the first time it is opened.
        /// </summary>
        private void OnChestOpen(object sender, GetDataHandlers.ChestOpenEventArgs e)
        {
            try
            {
                if (!MancerConfig.Chest.Enabled) return;

                // The coordinates are first treated as tile coordinates. If no chest is found and
                // either value is above 255, they are retried as pixels: (1600,800) becomes tile
                // (100,50).
                int chestIdx = Chest.FindChest(e.X, e.Y);
                if (chestIdx < 0)
                {
                    if (e.X > 255 || e.Y > 255)
                        chestIdx = Chest.FindChest(e.X / 16, e.Y / 16);
                }
                if (chestIdx < 0) return;

                // 已经处理过就跳过
                if (!_randomizedChests.Add(chestIdx)) return;

                RandomizeChest(chestIdx);
            }
            catch (Exception ex) { Console.WriteLine("[RandomForge] OnChestOpen 异常(已忽略): " + ex.Message); }
        }

        /// <summary>
        /// Decides each slot independently, including empty ones. ReplaceOriginal replaces every
        /// slot; otherwise each slot is replaced with probability Chance.
        /// </summary>
        private void RandomizeChest(int idx)
        {
            var chest = Main.chest[idx];
            if (chest == null) return;

            for (int i = 0; i < chest.item.Length; i++)
            {
                bool shouldReplace = MancerConfig.Chest.ReplaceOriginal
                    || _rand.NextDouble() < MancerConfig.Chest.Chance;

                if (shouldReplace)
                {
                    int randType = RandomItemType(MancerConfig.AllowCoinDrops, _chestBlacklist);
                    // When no valid type is found, for example all 20 draws were blacklisted, the
                    // slot is cleared instead of keeping its old item.
                    if (randType <= 0)
                    {
                        chest.item[i] = new Item();
                    }
                    else
                    {
                        var item = new Item();
                        item.SetDefaults(randType, new Terraria.GameContent.Items.ItemVariant(Terraria.Localization.NetworkText.FromLiteral("")));
                        // The stack is one more than the configured draw: Min 1 and Max 3 give 2
                        // to 4.
                        item.stack = 1 + _rand.Next(MancerConfig.RandomItemMinStack, MancerConfig.RandomItemMaxStack + 1);
                        chest.item[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the fishing roll's result before the catch is shown, but only when
        /// SonarShowsRandom is on and a drop was actually rolled.
        /// </summary>
        private void OnSetFishingResults(object sender, HookEvents.Terraria.Projectile.SetFishingCheckResultsEventArgs args)
        {
            try
            {
                if (!MancerConfig.Fish.Enabled) return;

                if (MancerConfig.Fish.SonarShowsRandom)
                {
                    if (args.fisher.rolledItemDrop <= 0) return;
                    int randType = RandomItemType(MancerConfig.AllowCoinDrops, _fishBlacklist);
                    if (randType > 0)
                        args.fisher.rolledItemDrop = randType;
                }
            }
            catch (Exception ex) { Console.WriteLine("[RandomForge] OnSetFishingResults 异常(已忽略): " + ex.Message); }
        }

        /// <summary>
        /// Replaces the item actually given to the angler with a fresh random draw. This is
        /// separate from the sonar swap, so the preview and the final catch are two independent
        /// rolls.
        /// </summary>
        private void OnFishingGiveItem(Terraria.Projectile bobber, HookEvents.Terraria.Projectile.AI_061_FishingBobber_GiveItemToPlayerEventArgs args)
        {
            try
            {
                if (!MancerConfig.Fish.Enabled) return;

                int randType = RandomItemType(MancerConfig.AllowCoinDrops, _fishBlacklist);
                if (randType > 0)
                    args.itemType = randType;
            }
            catch (Exception ex) { Console.WriteLine("[RandomForge] OnFishingGiveItem 异常(已忽略): " + ex.Message); }
        }

        #region 掉落工具

        /// <summary>
        /// Turns tile coordinates into pixels and drops the item in a 16×16 box at the tile's
        /// top-left corner.
        /// </summary>
        private void SpawnRandomItemAt(int tileX, int tileY, HashSet<int> blacklist)
        {
            int type = RandomItemType(MancerConfig.AllowCoinDrops, blacklist);
            if (type <= 0) return;
            // The same one-extra stack rule as chests: Min 1 and Max 3 give 2 to 4.
            int stack = 1 + _rand.Next(MancerConfig.RandomItemMinStack, MancerConfig.RandomItemMaxStack + 1);

            var src = new EntitySource_WorldGen();
            int wx = tileX * 16;
            int wy = tileY * 16;
            Item.NewItem(src, wx, wy, 16, 16, type, stack, false, 0, false);
        }

        private void SpawnRandomItemAtNpc(NPC npc, HashSet<int> blacklist)
        {
            int type = RandomItemType(MancerConfig.AllowCoinDrops, blacklist);
            if (type <= 0) return;
            int stack = 1 + _rand.Next(MancerConfig.RandomItemMinStack, MancerConfig.RandomItemMaxStack + 1);

            var src = new EntitySource_WorldGen();
            // Moves back 8 pixels on each axis so the 16×16 spawn box is centered on the NPC.
            int x = (int)npc.Center.X - 8;
            int y = (int)npc.Center.Y - 8;
            Item.NewItem(src, x, y, 16, 16, type, stack, false, 0, false);
        }

        /// <summary>
        /// Draws from item ids 1 to ItemID.Count−1 and rejects coins (unless allowed) and
        /// blacklisted ids. After 20 rejected draws it returns 0, which every caller treats as "no
        /// item".
        /// </summary>
        private int RandomItemType(bool allowCoins, HashSet<int> blacklist)
        {
            for (int attempt = 0; attempt < 20; attempt++)
            {
                int type = _rand.Next(1, ItemID.Count);
                if (type <= 0) continue;
                if (!allowCoins && IsCoin(type)) continue;
                if (blacklist != null && blacklist.Contains(type)) continue;
                return type;
            }
            return 0;
        }

        private static bool IsCoin(int id)
        {
            return id == ItemID.CopperCoin || id == ItemID.SilverCoin || id == ItemID.GoldCoin || id == ItemID.PlatinumCoin;
        }
        private HashSet<int> _tileBlacklist = new HashSet<int>();
        private HashSet<int> _creatureBlacklist = new HashSet<int>();
        private HashSet<int> _chestBlacklist = new HashSet<int>();
        private HashSet<int> _fishBlacklist = new HashSet<int>();
        /// <summary>
        /// Chest indices are only ever added to this set, and a reload keeps it.
        /// </summary>
        private HashSet<int> _randomizedChests = new HashSet<int>();
        #endregion

        // ═══════════════════════════════════════════════
        //  掉落（Mancer）管理员命令
        // ═══════════════════════════════════════════════
        private void RegisterMancerCommands()
        {
            Commands.ChatCommands.Add(new Command(
                new List<string> { "randommancer.admin.tile" }, CmdTile, "rmtile"));
            Commands.ChatCommands.Add(new Command(
                new List<string> { "randommancer.admin.npc" }, CmdNpc, "rmnpc"));
            Commands.ChatCommands.Add(new Command(
                new List<string> { "randommancer.admin.chest" }, CmdChest, "rmchest"));
            Commands.ChatCommands.Add(new Command(
                new List<string> { "randommancer.admin.fish" }, CmdFish, "rmfish"));
        }

        /// <summary>
        /// Case-insensitive through ToLower, and null counts as empty. Anything other than on or
        /// off returns false with the flag set to false.
        /// </summary>
        private static bool ParseOnOff(string s, out bool on)
        {
            s = (s ?? "").ToLower();
            if (s == "on") { on = true; return true; }
            if (s == "off") { on = false; return true; }
            on = false; return false;
        }

        /// <summary>
        /// With no argument it only reports the current state. Otherwise it changes the live
        /// MancerConfig section, so the tile hook sees the new value at its next call, and saves
        /// the whole merged file at once.
        /// </summary>
        private void CmdTile(CommandArgs args)
        {
            var p = args.Player;
            var param = args.Parameters;
            if (param.Count == 0) { p.SendInfoMessage("物块随机掉落：" + (MancerConfig.Tile.Enabled ? "开" : "关")); return; }
            bool v;
            if (!ParseOnOff(param[0], out v)) { p.SendErrorMessage("用法: /rmtile [on/off]"); return; }
            MancerConfig.Tile.Enabled = v;
            SaveConfig();
            p.SendSuccessMessage("物块随机掉落已" + (v ? "开启" : "关闭") + "。");
        }

        /// <summary>
        /// Same pattern as the tile toggle, for the creature section used by OnNpcLoot.
        /// </summary>
        private void CmdNpc(CommandArgs args)
        {
            var p = args.Player;
            var param = args.Parameters;
            if (param.Count == 0) { p.SendInfoMessage("生物随机掉落：" + (MancerConfig.Creature.Enabled ? "开" : "关")); return; }
            bool v;
            if (!ParseOnOff(param[0], out v)) { p.SendErrorMessage("用法: /rmnpc [on/off]"); return; }
            MancerConfig.Creature.Enabled = v;
            SaveConfig();
            p.SendSuccessMessage("生物随机掉落已" + (v ? "开启" : "关闭") + "。");
        }

        /// <summary>
        /// Same pattern for the chest section. Chests already recorded as randomized stay recorded,
        /// so turning this back on does not redo them.
        /// </summary>
        private void CmdChest(CommandArgs args)
        {
            var p = args.Player;
            var param = args.Parameters;
            if (param.Count == 0) { p.SendInfoMessage("宝箱随机掉落：" + (MancerConfig.Chest.Enabled ? "开" : "关")); return; }
            bool v;
            if (!ParseOnOff(param[0], out v)) { p.SendErrorMessage("用法: /rmchest [on/off]"); return; }
            MancerConfig.Chest.Enabled = v;
            SaveConfig();
            p.SendSuccessMessage("宝箱随机掉落已" + (v ? "开启" : "关闭") + "。");
        }

        /// <summary>
        /// Same pattern for the fish section; both fishing hooks check this one flag.
        /// </summary>
        private void CmdFish(CommandArgs args)
        {
            var p = args.Player;
            var param = args.Parameters;
            if (param.Count == 0) { p.SendInfoMessage("钓鱼随机掉落：" + (MancerConfig.Fish.Enabled ? "开" : "关")); return; }
            bool v;
            if (!ParseOnOff(param[0], out v)) { p.SendErrorMessage("用法: /rmfish [on/off]"); return; }
            MancerConfig.Fish.Enabled = v;
            SaveConfig();
            p.SendSuccessMessage("钓鱼随机掉落已" + (v ? "开启" : "关闭") + "。");
        }
    }
}
