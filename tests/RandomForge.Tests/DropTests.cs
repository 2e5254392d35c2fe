/*
 * Checks the random drops by setting c.Mancer options in Start, driving the stub's KillTile,
 * NPC.Kill, OnChestOpen and FishingCatch, and reading back items, chests and inventories. Dropped
 * counts only active Main.item entries, which are items lying in the world. Dirt's tile type 0
 * yields item 2 through the stub's own drop.
 */
using System.Linq;
using Terraria;
using Terraria.ID;
using TShockAPI;
using Xunit;

namespace RandomForge.Tests
{
    public class DropTests : ServerTest
    {
        private static int[] Dropped => Main.item.Where(i => i.active).Select(i => i.type).ToArray();

        private static void Dirt(int x, int y) => WorldGen.PlaceTile(x, y, 0);

        [Fact]
        public void BrokenTileDropsARandomItemBesideItsOwn()
        {
            // Item 2 is blacklisted, so the single 2 among the two items is the tile's own drop
            // and the other one is random.
            Start(c => { c.Mancer.Tile.Chance = 1; c.Mancer.Tile.Blacklist.Add(2); });
            Dirt(100, 62);

            WorldGen.KillTile(100, 62);

            Assert.False(Main.tile[100, 62].active());
            Assert.Equal(2, Dropped.Length);
            Assert.Equal(1, Dropped.Count(type => type == 2));
        }

        [Fact]
        public void BlockOriginalStillBreaksTheTileWithoutItsOwnDrop()
        {
            Start(c => { c.Mancer.Tile.Chance = 1; c.Mancer.Tile.BlockOriginal = true; c.Mancer.Tile.Blacklist.Add(2); });
            Dirt(100, 62);

            WorldGen.KillTile(100, 62);

            Assert.False(Main.tile[100, 62].active());
            // BlockOriginal still breaks the tile but takes away its own drop.
            Assert.Single(Dropped);
            Assert.NotEqual(2, Dropped[0]);
        }

        [Fact]
        public void BlacklistAndCoinRuleKeepItemsOutOfRandomDrops()
        {
            Start(c =>
            {
                c.Mancer.Tile.Chance = 1;
                c.Mancer.Tile.BlockOriginal = true;
                c.Mancer.AllowCoinDrops = false;
                // ItemID.Count is 6145, so this blacklists every ID except the coins 71–74, and
                // AllowCoinDrops false removes those too. The 1000 breaks that follow must then
                // drop nothing.
                c.Mancer.Tile.Blacklist.AddRange(Enumerable.Range(1, 6144).Where(id => id < 71 || id > 74));
            });

            for (int x = 0; x < 200; x++) for (int y = 62; y < 67; y++) { Dirt(x, y); WorldGen.KillTile(x, y); }

            Assert.Empty(Dropped);
        }

        [Fact]
        public void DeadCreatureDropsRandomlyAndBlockOriginalSparesOnlyBosses()
        {
            Start(c => { c.Mancer.Creature.Chance = 1; c.Mancer.Creature.BlockOriginal = true; c.Mancer.AllowCoinDrops = false; });

            // Type 1 is not in the stub's boss set, so its blocked original drop would have been a
            // copper coin. The single item must therefore be random and not a coin.
            Main.npc[NPC.NewNPC(null, 1600, 960, 1)].Kill();
            var enemyDrop = Assert.Single(Dropped);
            Assert.NotInRange(enemyDrop, 71, 74);

            // Type 4 is a stub boss, and its gold coin survives BlockOriginal, so 1 earlier item +
            // gold coin + random drop = 3 items.
            Main.npc[NPC.NewNPC(null, 1600, 960, 4)].Kill();
            Assert.Equal(3, Dropped.Length);
            Assert.Contains(ItemID.GoldCoin, Dropped);
        }

        [Fact]
        public void ChestIsRandomizedOnFirstOpeningOnly()
        {
            Start(c => { c.Mancer.Chest.ReplaceOriginal = true; c.Mancer.Chest.Blacklist.Add(9); });
            var chest = Main.chest[0] = new Chest { x = 104, y = 60 };
            chest.item[0].SetDefaults(9);

            GetDataHandlers.OnChestOpen(Ply, 104, 60);
            var first = chest.item.Select(i => (i.type, i.stack)).ToArray();
            GetDataHandlers.OnChestOpen(Ply, 104, 60);

            // All 40 slots, even those that were empty before, must hold non-blacklisted items,
            // and reopening must change nothing.
            Assert.All(first, slot => Assert.True(slot.type > 0 && slot.type != 9));
            Assert.Equal(first, chest.item.Select(i => (i.type, i.stack)));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CatchIsRandomAndSonarFollowsItsSwitch(bool sonarShowsRandom)
        {
            Start(c => { c.Mancer.Fish.SonarShowsRandom = sonarShowsRandom; c.Mancer.Fish.Blacklist.Add(2290); });

            int sonar = new Projectile().FishingCatch(Me, 2290);

            Assert.True(Me.inventory[0].type > 0 && Me.inventory[0].type != 2290);
            // 2290 is blacklisted, so slot 0 gets another item either way. The returned
            // rolledItemDrop changes only when SonarShowsRandom is on.
            Assert.Equal(sonarShowsRandom, sonar != 2290);
        }

        [Fact]
        public void DropSwitchesShowSwitchAndSaveTheirState()
        {
            Start(c => { });

            // With no argument this prints the status line checked below, and "maybe" prints the
            // usage line.
            Type("/rmtile");
            Type("/rmfish maybe");
            foreach (var (command, part) in new[] { ("rmtile", "物块破坏随机"), ("rmnpc", "生物随机"), ("rmchest", "宝箱随机"), ("rmfish", "钓鱼随机") })
            {
                Type($"/{command} off");
                Assert.False((bool)SavedConfig()["随机掉落"][part]["启用"]);
            }

            Assert.Contains("物块随机掉落：开", Output.ToString());
            Assert.Contains("用法: /rmfish [on/off]", Output.ToString());
            Assert.Equal("[71,72,73]", SavedConfig()["随机事件"]["物品变化设置"]["物品黑名单_ID列表"].ToString(Newtonsoft.Json.Formatting.None));
            Dirt(100, 62);
            WorldGen.KillTile(100, 62);
            Assert.Equal(new[] { 2 }, Dropped);
        }
    }
}
