// 替身：TShock 服务器中 Terraria（TerrariaServer / OTAPI）部分的简易替身，不是 TShock，也不是 Terraria。
// 只有 RandomForge 调用的成员，外加宿主驱动它们的几个入口：Main.Update、NPC.Kill、Projectile.FishingCatch、WorldGen.KillTile。
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Terraria.DataStructures;
using Terraria.ID;
using Terraria.Localization;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }
}

namespace Terraria
{
    public class Main
    {
        /// <summary>
        /// The world here is a fixed 200 by 150 tiles. In Terraria these values come from the
        /// loaded world, and even a small world is 4200 tiles wide.
        /// </summary>
        public static int maxTilesX = 200;
        public static int maxTilesY = 150;
        public static Player[] player;
        public static NPC[] npc;
        public static Item[] item;
        public static Projectile[] projectile;
        public static Chest[] chest;
        public static Tile[,] tile;
        public static bool[] debuff;
        public static bool raining;
        public static int rainTime;
        public static float maxRaining;
        public static float windSpeedTarget;
        public static bool sandstormHappening;
        public static int sandstormTime;
        public static Random rand = new Random();
        private static readonly ConcurrentQueue<Action> MainThreadActions = new ConcurrentQueue<Action>();

        /// <summary>宿主创建：一个空白的小世界，256 个不在线的玩家位。</summary>
        public Main()
        {
            player = New<Player>(256);
            npc = New<NPC>(200);
            item = New<Item>(400);
            projectile = New<Projectile>(1000);
            chest = new Chest[1000];
            tile = new Tile[maxTilesX, maxTilesY];
            for (int x = 0; x < maxTilesX; x++) for (int y = 0; y < maxTilesY; y++) tile[x, y] = new Tile();
            debuff = new bool[BuffID.Count];
            // Only these IDs are marked as debuffs here, while Terraria marks many more in
            // Main.debuff.
            foreach (int id in new[] { 20, 21, 22, 23, 24, 30, 31, 32, 33, 35, 36, 39, 44, 46, 47, 69, 70, 80 }) debuff[id] = true;
            raining = false; rainTime = 0; maxRaining = 0; windSpeedTarget = 0;
            sandstormHappening = false; sandstormTime = 0;
            WorldGen.meteorShower = false;
            MainThreadActions.Clear();
            NetMessage.Sent.Clear();
        }

        internal static T[] New<T>(int count) where T : new()
        {
            var array = new T[count];
            for (int i = 0; i < count; i++) array[i] = new T();
            return array;
        }

        public static void StartRain(bool netsend, float maxRain)
        {
            raining = true;
            maxRaining = maxRain;
            rainTime = Math.Max(rainTime, 3600);
        }

        public static void QueueMainThreadAction(Action action) => MainThreadActions.Enqueue(action);

        /// <summary>宿主每帧调用一次（每秒 60 次）：触发 Main.Update 钩子，再执行排队到主线程的动作。</summary>
        public void Update()
        {
            // Nothing else of a game tick runs here, whereas Terraria's update also moves players,
            // NPCs, projectiles and the world each frame.
            HookEvents.Terraria.Main.Update?.Invoke(this, new HookEvents.Terraria.Main.UpdateEventArgs());
            while (MainThreadActions.TryDequeue(out var action)) action();
        }
    }

    public abstract class Entity
    {
        public bool active;
        public Vector2 Center;
        public Vector2 velocity;
    }

    public class Player : Entity
    {
        public int itemAnimation;
        public int itemTime;
        public bool channel;
        public bool pulley;
        public Item[] inventory = Main.New<Item>(58);
        public int statLife = 100;
        public int statLifeMax = 100;
        public int statMana = 20;
        public int statManaMax = 20;
        public int[] buffType = new int[44];
        public int[] buffTime = new int[44];

        /// <summary>物品放进背包第一个空位（0–49）；背包满时掉在玩家脚下。</summary>
        public int QuickSpawnItem(IEntitySource source, int item, int stack = 1)
        {
            // Items go straight into the inventory here. Terraria's QuickSpawnItem instead drops
            // the item at the player to be picked up and returns a Main.item index, not a slot.
            for (int i = 0; i < 50; i++)
            {
                if (inventory[i].type != 0) continue;
                inventory[i].SetDefaults(item);
                inventory[i].stack = stack;
                return i;
            }
            return Item.NewItem(source, (int)Center.X, (int)Center.Y, 0, 0, item, stack);
        }

        public void AddBuff(int type, int timeToAdd, bool quiet = true)
        {
            // The quiet flag is ignored here. In Terraria, a non-quiet AddBuff on a client also
            // sends the buff to the server.
            int slot = Array.IndexOf(buffType, type);
            if (slot < 0) slot = Array.IndexOf(buffType, 0);
            if (slot < 0) return;
            buffType[slot] = type;
            buffTime[slot] = Math.Max(buffTime[slot], timeToAdd);
        }
    }

    public class Item : Entity
    {
        // 替身的小物品表：这些是工具/武器（堆叠 1，可有修饰词），其余 ID 都当作可堆叠到 9999 的材料。
        private static readonly Dictionary<int, string> Tools = new Dictionary<int, string>
        {
            [1] = "Iron Pickaxe", [4] = "Iron Broadsword", [10] = "Iron Axe", [3506] = "Copper Axe", [3507] = "Copper Shortsword", [3509] = "Copper Pickaxe"
        };
        private static readonly Dictionary<int, string> Names = new Dictionary<int, string>
        {
            [2] = "Dirt Block", [3] = "Stone Block", [8] = "Torch", [9] = "Wood", [71] = "Copper Coin", [72] = "Silver Coin", [73] = "Gold Coin", [74] = "Platinum Coin", [116] = "Meteorite"
        };

        public int type;
        public int stack;
        public int prefix;
        public int maxStack;
        public string Name = "";

        public void SetDefaults(int Type)
        {
            type = Type;
            stack = Type > 0 ? 1 : 0;
            prefix = 0;
            maxStack = Type <= 0 ? 0 : Tools.ContainsKey(Type) ? 1 : 9999;
            Name = Type <= 0 ? "" : Tools.TryGetValue(Type, out var tool) ? tool : Names.TryGetValue(Type, out var name) ? name : "Item #" + Type;
        }

        public void SetDefaults(int Type, Terraria.GameContent.Items.ItemVariant variant) => SetDefaults(Type);

        /// <summary>
        /// Any single-stack item counts here, while Terraria decides by the item's kind, such as
        /// weapon, tool or accessory.
        /// </summary>
        public bool CanHavePrefixes() => type > 0 && maxStack == 1;

        /// <summary>-1：随机修饰词（仅限可有修饰词的物品）；其他值：指定修饰词。</summary>
        public bool Prefix(int prefixWeWant)
        {
            if (!CanHavePrefixes()) return false;
            // Any prefix from 1 to 84 can come out here, whatever the item, while Terraria rolls
            // only prefixes that suit the item.
            prefix = prefixWeWant == -1 ? Main.rand.Next(1, 85) : prefixWeWant;
            return true;
        }

        /// <summary>在世界像素坐标 X, Y 处放下一件物品，返回它在 Main.item 中的下标。</summary>
        public static int NewItem(IEntitySource source, int X, int Y, int Width, int Height, int Type, int Stack = 1, bool noBroadcast = false, int pfix = 0, bool noGrabDelay = false)
        {
            int i = Array.FindIndex(Main.item, it => !it.active);
            if (i < 0) return Main.item.Length;
            var item = Main.item[i] = new Item();
            item.SetDefaults(Type);
            item.stack = Stack;
            item.prefix = pfix;
            item.active = true;
            item.Center = new Vector2(X + Width / 2, Y + Height / 2);
            return i;
        }
    }

    public class NPC : Entity
    {
        // 替身的小生物表（真实 ID）：其余 ID 都是敌怪。
        private static readonly HashSet<int> Bosses = new HashSet<int> { 4, 35, 50, 113, 222, 262, 370, 398 };
        private static readonly HashSet<int> Town = new HashSet<int> { 17, 18, 19, 20, 22, 38, 54, 107, 108 };
        private static readonly HashSet<int> Critters = new HashSet<int> { 46, 55, 74, 148, 149, 297, 298, 299, 300 };

        public int netID;
        public int type;
        public int target = -1;
        public bool boss;
        public bool townNPC;
        public bool friendly;

        public void SetDefaults(int Type)
        {
            netID = type = Type;
            boss = Bosses.Contains(Type);
            townNPC = Town.Contains(Type);
            friendly = townNPC || Critters.Contains(Type);
        }

        /// <summary>在世界像素坐标 X, Y 处生成生物，返回它在 Main.npc 中的下标。</summary>
        public static int NewNPC(IEntitySource source, int X, int Y, int Type)
        {
            int i = Array.FindIndex(Main.npc, n => !n.active);
            if (i < 0) return Main.npc.Length;
            var npc = Main.npc[i] = new NPC();
            npc.SetDefaults(Type);
            npc.active = true;
            npc.Center = new Vector2(X, Y);
            return i;
        }

        /// <summary>宿主调用：生物死亡。触发 NPCLoot 钩子；未被取消时掉落自身的钱币（Boss 为金币），然后消失。</summary>
        public void Kill()
        {
            var args = new HookEvents.Terraria.NPC.NPCLootEventArgs();
            HookEvents.Terraria.NPC.NPCLoot?.Invoke(this, args);
            if (args.ContinueExecution)
                Item.NewItem(new EntitySource_Parent(this), (int)Center.X, (int)Center.Y, 0, 0, boss ? ItemID.GoldCoin : ItemID.CopperCoin);
            active = false;
        }
    }

    public class Projectile : Entity
    {
        public int type;
        public int damage;
        public int owner;

        public static int NewProjectile(IEntitySource spawnSource, float X, float Y, float SpeedX, float SpeedY, int Type, int Damage, float KnockBack, int Owner = -1)
        {
            int i = Array.FindIndex(Main.projectile, p => !p.active);
            if (i < 0) return Main.projectile.Length;
            Main.projectile[i] = new Projectile { active = true, type = Type, damage = Damage, owner = Owner, Center = new Vector2(X, Y), velocity = new Vector2(SpeedX, SpeedY) };
            return i;
        }

        /// <summary>
        /// 宿主调用：这个浮标钓到了 rolledItem。先触发 SetFishingCheckResults（之后 fisher.rolledItemDrop 就是声纳显示的物品），
        /// 再触发 AI_061_FishingBobber_GiveItemToPlayer，未被取消时把 itemType 交给玩家。返回声纳显示的物品。
        /// </summary>
        public int FishingCatch(Player thePlayer, int rolledItem)
        {
            var check = new HookEvents.Terraria.Projectile.SetFishingCheckResultsEventArgs();
            check.fisher.rolledItemDrop = rolledItem;
            HookEvents.Terraria.Projectile.SetFishingCheckResults?.Invoke(this, check);
            var give = new HookEvents.Terraria.Projectile.AI_061_FishingBobber_GiveItemToPlayerEventArgs { itemType = check.fisher.rolledItemDrop };
            HookEvents.Terraria.Projectile.AI_061_FishingBobber_GiveItemToPlayer?.Invoke(this, give);
            if (give.ContinueExecution) thePlayer.QuickSpawnItem(new EntitySource_Parent(this), give.itemType);
            return check.fisher.rolledItemDrop;
        }
    }

    public class Chest
    {
        public Item[] item = Main.New<Item>(40);
        public int x;
        public int y;

        /// <summary>按物块坐标找宝箱，没有时返回 -1。</summary>
        public static int FindChest(int X, int Y) => Array.FindIndex(Main.chest, c => c != null && c.x == X && c.y == Y);
    }

    public class Tile
    {
        public ushort type;
        private bool _active;

        public bool active() => _active;
        public void active(bool value) => _active = value;
    }

    public static class WorldGen
    {
        /// <summary>替身：流星雨是否正在进行。</summary>
        public static bool meteorShower;
        // 替身的小掉落表：物块类型 → 物品（泥土、石块、草、木头、陨石）
        private static readonly Dictionary<int, int> TileDrops = new Dictionary<int, int> { [0] = 2, [1] = 3, [2] = 2, [30] = 9, [37] = 116 };

        public static bool PlaceTile(int i, int j, int Type, bool mute = false, bool forced = false, int plr = -1, int style = 0)
        {
            // Any type goes on any empty tile here. Terraria's PlaceTile also checks the tile's
            // placement rules and anchors.
            var tile = Main.tile[i, j];
            if (tile.active() && !forced) return false;
            tile.active(true);
            tile.type = (ushort)Type;
            return true;
        }

        /// <summary>触发 KillTile 钩子；未被取消时破坏物块，并在 fail/effectOnly/noItem 都为假时掉落物块自身的物品。</summary>
        public static void KillTile(int i, int j, bool fail = false, bool effectOnly = false, bool noItem = false)
        {
            var args = new HookEvents.Terraria.WorldGen.KillTileEventArgs { i = i, j = j, fail = fail, effectOnly = effectOnly, noItem = noItem, OriginalMethod = KillTileOriginal };
            HookEvents.Terraria.WorldGen.KillTile?.Invoke(null, args);
            if (args.ContinueExecution) KillTileOriginal(args.i, args.j, args.fail, args.effectOnly, args.noItem);
        }

        private static void KillTileOriginal(int i, int j, bool fail, bool effectOnly, bool noItem)
        {
            var tile = Main.tile[i, j];
            if (!tile.active() || fail || effectOnly) return;
            if (!noItem && TileDrops.TryGetValue(tile.type, out int drop)) Item.NewItem(new EntitySource_WorldGen(), i * 16, j * 16, 16, 16, drop);
            tile.active(false);
        }

        public static void StartMeteorShower() => meteorShower = true;

        /// <summary>在世界某处放下一小块陨石（物块 37）。</summary>
        public static bool dropMeteor(bool ignorePlayers)
        {
            // This always succeeds and ignores ignorePlayers, while Terraria's dropMeteor can
            // fail, for example near players.
            int x = Main.rand.Next(10, Main.maxTilesX - 10);
            int y = Main.rand.Next(10, Main.maxTilesY - 10);
            for (int dx = -2; dx <= 2; dx++) for (int dy = -1; dy <= 1; dy++) PlaceTile(x + dx, y + dy, 37, forced: true);
            return true;
        }
    }

    /// <summary>替身里没有客户端连接：数据包不发出去，只按顺序记在 Sent 里（类型、接收者、number、number2、number3）。</summary>
    public static class NetMessage
    {
        public static readonly List<(int msgType, int remoteClient, int number, float number2, float number3)> Sent = new List<(int, int, int, float, float)>();

        public static void SendData(int msgType, int remoteClient = -1, int ignoreClient = -1, NetworkText text = null, int number = 0, float number2 = 0f, float number3 = 0f, float number4 = 0f, int number5 = 0)
            => Sent.Add((msgType, remoteClient, number, number2, number3));
        /// <summary>
        /// This sends and records nothing, unlike SendData here. Terraria's SendTileSquare sends
        /// that tile area to clients.
        /// </summary>
        public static void SendTileSquare(int whoAmi, int tileX, int tileY, int xSize = 1) { }
    }
}

namespace Terraria.ID
{
    public static class NPCID { public const int Count = 688; }
    public static class ProjectileID { public const int Count = 1022; }
    public static class BuffID { public const int Count = 353; }
    public static class MessageID { public const int SyncEquipment = 5; }

    public static class ItemID
    {
        public const int Count = 6145;
        public const int CopperCoin = 71;
        public const int SilverCoin = 72;
        public const int GoldCoin = 73;
        public const int PlatinumCoin = 74;
    }
}

namespace Terraria.DataStructures
{
    public interface IEntitySource { }

    public class EntitySource_Parent : IEntitySource
    {
        public readonly Entity Entity;

        public EntitySource_Parent(Entity entity) { Entity = entity; }
    }

    public class EntitySource_SpawnNPC : IEntitySource { }
    public class EntitySource_WorldGen : IEntitySource { }

    public struct FishingAttempt
    {
        public int rolledItemDrop;
    }
}

namespace Terraria.Localization
{
    public class NetworkText
    {
        public static readonly NetworkText Empty = new NetworkText("");
        private readonly string _text;

        private NetworkText(string text) { _text = text; }

        public static NetworkText FromLiteral(string text) => new NetworkText(text);
        public override string ToString() => _text;
    }
}

namespace Terraria.GameContent.Items
{
    public class ItemVariant
    {
        public readonly NetworkText Description;

        public ItemVariant(NetworkText description) { Description = description; }
    }
}
