/*
 * Checks the random events by configuring c.Mayhem in Start, calling Tick, and reading the results
 * off the stub world: buff slots, inventory, Main.npc, Main.projectile, tiles, weather flags,
 * NetMessage.Sent and the text in Output. Each test names one event kind to Certain and, where
 * that kind has sub-kinds, one sub-kind to Only<...>, then asserts on that kind's outcome. Buffs
 * counts the nonzero entries of Me.buffType.
 */
using System;
using System.Linq;
using Terraria;
using Xunit;

namespace RandomForge.Tests
{
    public class EventTests : ServerTest
    {
        private static int Buffs => Me.buffType.Count(b => b > 0);

        [Fact]
        public void MovingPlayerIsStruckStillPlayerIsNotAndCooldownHolds()
        {
            // Twenty Tick(false) calls must add no buff, and one Tick(true) must add 1 to 3 buffs.
            // After the types are cleared, twenty more Tick(true) calls must add none while the
            // 600-second cooldown holds.
            Start(c => { Certain(c, "Buff"); c.Mayhem.Probability.CooldownSeconds = 600; });

            Tick(false, 20);
            Assert.Equal(0, Buffs);
            Tick(true);
            Assert.InRange(Buffs, 1, 3);
            // Clearing only buffType frees every slot for the stub's AddBuff, which finds slots by
            // type or by the first 0.
            Array.Clear(Me.buffType);
            Tick(true, 20);
            Assert.Equal(0, Buffs);
        }

        [Fact]
        public void ZeroWeightAndDisabledKindsAreNeverPicked()
        {
            Start(c =>
            {
                Certain(c, "Buff");
                c.Mayhem.Probability.Weights.Item = 1000;
                c.Mayhem.Plugin.ItemEnabled = false;
                c.Mayhem.Item.SubWeights = Only<RandomMayhem.ItemSubWeights>("Give");
            });

            // Item has weight 1000 but ItemEnabled is false. After 50 ticks, an empty inventory
            // shows the item kind never ran, and no active NPC shows no spawn happened.
            Tick(true, 50);

            Assert.True(Buffs > 0);
            Assert.All(Me.inventory, item => Assert.Equal(0, item.type));
            Assert.DoesNotContain(Main.npc, npc => npc.active);
        }

        /// <summary>
        /// Each case puts 100 percent on one pool or on none, and exactly 3 creatures must appear
        /// every time.
        /// </summary>
        [Theory]
        [InlineData(100, 0, 0)]
        [InlineData(0, 100, 0)]
        [InlineData(0, 0, 100)]
        [InlineData(0, 0, 0)]
        public void CreaturesOfThePickedPoolAppearNearThePlayerAndTargetThem(double boss, double friendly, double town)
        {
            Start(c =>
            {
                Certain(c, "Spawn");
                c.Mayhem.Spawn.MinCount = c.Mayhem.Spawn.MaxCount = 3;
                c.Mayhem.Spawn.BossChancePercent = boss;
                c.Mayhem.Spawn.FriendlyChancePercent = friendly;
                c.Mayhem.Spawn.NpcChancePercent = town;
            });

            Tick(true);

            var spawned = Main.npc.Where(npc => npc.active).ToList();
            Assert.Equal(3, spawned.Count);
            foreach (var npc in spawned)
            {
                Assert.Equal(0, npc.target);
                // The flags come from the stub's tables. A town NPC is also friendly there, so
                // friendly + town > 0 expects friendly in both the critter case and the town case.
                Assert.Equal(boss > 0, npc.boss);
                Assert.Equal(town > 0, npc.townNPC);
                Assert.Equal(friendly + town > 0, npc.friendly);
                // Pixel distance divided by 16 gives tiles. For example, 64 pixels right and 48
                // down is 80 pixels, which is 5 tiles, inside the required 3 to 16.
                double tiles = Math.Sqrt(Math.Pow(npc.Center.X - Me.Center.X, 2) + Math.Pow(npc.Center.Y - Me.Center.Y, 2)) / 16;
                Assert.InRange(tiles, 3, 16);
            }
        }

        [Theory]
        [InlineData("Give")]
        [InlineData("Reduce")]
        [InlineData("ChangeStack")]
        [InlineData("ChangeId")]
        [InlineData("RandomPrefix")]
        public void ItemEventsWorkOnTheInventory(string kind)
        {
            Start(c =>
            {
                Certain(c, "Item");
                c.Mayhem.Item.SubWeights = Only<RandomMayhem.ItemSubWeights>(kind);
                c.Mayhem.Item.Blacklist.Add(3);
            });
            var held = Me.inventory[0];
            // RandomPrefix needs 3509, a tool in the stub table and so able to take prefixes. The
            // other kinds work on a stack of 500 of item 3, which is blacklisted so ChangeId
            // cannot hand it back.
            held.SetDefaults(kind == "RandomPrefix" ? 3509 : 3);
            held.stack = kind == "RandomPrefix" ? 1 : 500;

            Tick(true);

            switch (kind)
            {
                case "Give": Assert.True(Me.inventory[1].type > 0 && Me.inventory[1].stack > 0); break;
                case "Reduce": Assert.True(Me.inventory[0].type == 0 || held.stack < 500); break;
                case "ChangeStack": Assert.Contains($"数量变成了 {held.stack}！", Output.ToString()); break;
                case "ChangeId": Assert.NotEqual(3, held.type); break;
                // The stub's Prefix(-1) draws Main.rand.Next(1, 85), which gives 1 to 84.
                case "RandomPrefix": Assert.InRange(held.prefix, 1, 84); break;
            }
        }

        /// <summary>
        /// Each state is life/lifeMax/mana/manaMax, starting from 1/1/0/0 with a change of 500. Max
        /// life going up gives 500, not 501, and going down stops at 1. Max mana going up stops at
        /// 200, and going down from 0 gives 1. Current life cannot leave 1 and current mana cannot
        /// leave 0, yet both messages must still appear over the 30 ticks.
        /// </summary>
        [Theory]
        [InlineData("CurrentHealth", "1/1/0/0", "你的生命恢复了 1！|你失去了 1 点生命！")]
        [InlineData("CurrentMana", "1/1/0/0", "你的魔力恢复了 1！|你失去了 1 点魔力！")]
        [InlineData("MaxHealth", "1/500/0/0|1/1/0/0", "生命上限变成了 500！|生命上限变成了 1！")]
        [InlineData("MaxMana", "1/1/0/200|1/1/0/1", "魔力上限变成了 200！|魔力上限变成了 1！")]
        public void LifeAndManaGoUpAndDownWithinCapsAndFloors(string kind, string states, string messages)
        {
            Start(c =>
            {
                Certain(c, "HealthMana");
                c.Mayhem.HealthMana.SubWeights = Only<RandomMayhem.HealthManaSubWeights>(kind);
                c.Mayhem.HealthMana.MaxChangeMin = c.Mayhem.HealthMana.MaxChangeMax = c.Mayhem.HealthMana.MaxChangeStep = 500;
            });
            Me.statLife = Me.statLifeMax = 1;
            Me.statMana = Me.statManaMax = 0;

            for (int i = 0; i < 30; i++)
            {
                Tick(true);
                Assert.Contains($"{Me.statLife}/{Me.statLifeMax}/{Me.statMana}/{Me.statManaMax}", states.Split('|'));
            }
            foreach (string message in messages.Split('|')) Assert.Contains(message, Output.ToString());
            // The change is also sent with number 0: message 42 for the mana kinds and 16 for the
            // life kinds.
            Assert.Contains(NetMessage.Sent, sent => sent.msgType == (kind.EndsWith("Mana") ? 42 : 16) && sent.number == 0);
        }

        [Fact]
        public void ProjectilesFromTheWhitelistAppearAroundThePlayer()
        {
            Start(c =>
            {
                Certain(c, "Projectile");
                c.Mayhem.Projectile.MinCount = c.Mayhem.Projectile.MaxCount = 3;
                c.Mayhem.Projectile.Whitelist.Add(5);
            });

            Tick(true);

            var shots = Main.projectile.Where(p => p.active).ToList();
            Assert.Equal(3, shots.Count);
            Assert.All(shots, p => Assert.Equal(5, p.type));
            // This is the Manhattan distance from Me.Center in pixels, 1 to 320, so at most 20
            // tiles.
            Assert.All(shots, p => Assert.InRange(Math.Abs(p.Center.X - Me.Center.X) + Math.Abs(p.Center.Y - Me.Center.Y), 1, 320));
        }

        [Fact]
        public void DebuffsLandForTheConfiguredDuration()
        {
            Start(c =>
            {
                Certain(c, "Buff");
                c.Mayhem.Buff.AllowBuff = false;
                c.Mayhem.Buff.MinDurationSec = c.Mayhem.Buff.MaxDurationSec = 30;
            });

            Tick(true, 10);

            // With AllowBuff false, every applied type must be marked in the stub's Main.debuff. A
            // 30-second duration is 1800 ticks at 60 per second.
            var slots = Enumerable.Range(0, Me.buffType.Length).Where(i => Me.buffType[i] > 0).ToList();
            Assert.NotEmpty(slots);
            Assert.All(slots, i => Assert.True(Main.debuff[Me.buffType[i]]));
            Assert.All(slots, i => Assert.Equal(30 * 60, Me.buffTime[i]));
            // The stub records SendData as (type, remoteClient, number, number2, number3). Each
            // buff must therefore go out as message 55, with number2 set to the buff type and
            // number3 to 1800.
            Assert.All(slots, i => Assert.Contains((55, 0, 0, (float)Me.buffType[i], 30f * 60), NetMessage.Sent));
        }

        [Theory]
        [InlineData("Place")]
        [InlineData("Remove")]
        [InlineData("Replace")]
        public void TilesAroundThePlayerChange(string kind)
        {
            Start(c =>
            {
                Certain(c, "Tile");
                c.Mayhem.Tile.SubWeights = Only<RandomMayhem.TileSubWeights>(kind);
                c.Mayhem.Tile.MinRadius = c.Mayhem.Tile.MaxRadius = 2;
                c.Mayhem.Tile.Whitelist.Add(30);
            });
            // This is the 5 by 5 block centred on tile (100, 60), matching radius 2. For Remove
            // and Replace, its tiles start as active type 0.
            var area = (from x in Enumerable.Range(98, 5) from y in Enumerable.Range(58, 5) select Main.tile[x, y]).ToList();
            if (kind != "Place") foreach (var tile in area) { tile.active(true); tile.type = 0; }

            Tick(true);

            int wood = area.Count(t => t.active() && t.type == 30);
            int gone = area.Count(t => !t.active());
            Assert.True(kind == "Remove" ? gone > 0 && wood == 0 : wood > 0);
            if (kind == "Replace") Assert.Equal(0, gone);
            // The stub's KillTile would drop item 2 for a type-0 tile, so no active item means
            // removals did not go through a KillTile that drops items.
            Assert.DoesNotContain(Main.item, item => item.active);
        }

        [Theory]
        [InlineData("MeteorShower")]
        [InlineData("MeteorDrop")]
        [InlineData("BoulderRain")]
        [InlineData("HeavyRain")]
        [InlineData("Blizzard")]
        [InlineData("Sandstorm")]
        public void DisasterIsBroadcastToAll(string kind)
        {
            Start(c =>
            {
                Certain(c, "Disaster");
                c.Mayhem.Disaster.SubWeights = Only<RandomMayhem.DisasterSubWeights>(kind);
            });

            Tick(true);

            // Output must contain the [所有人·信息] tag for every kind.
            Assert.Contains("[所有人·信息]", Output.ToString());
            switch (kind)
            {
                case "MeteorShower": Assert.True(WorldGen.meteorShower); break;
                case "MeteorDrop": Assert.Contains(Main.tile.Cast<Tile>(), t => t.active() && t.type == 37); break;
                case "BoulderRain": Assert.Equal(5, Main.projectile.Count(p => p.active)); break;
                // The stub's StartRain only raises rainTime to 3600, so the 7200 checked here must
                // be set by the event itself.
                case "HeavyRain": Assert.True(Main.raining && Main.rainTime >= 120 * 60); break;
                case "Blizzard": Assert.True(Main.raining && Math.Abs(Main.windSpeedTarget) == 0.8f); break;
                case "Sandstorm": Assert.True(Main.sandstormHappening); break;
            }
        }

        [Fact]
        public void NoDisasterAgainWithinItsCooldown()
        {
            Start(c =>
            {
                Certain(c, "Disaster");
                c.Mayhem.Disaster.SubWeights = Only<RandomMayhem.DisasterSubWeights>("HeavyRain");
            });

            Tick(true, 30);

            Assert.Single(Output.ToString().Split('\n'), line => line.Contains("暴雨降临"));
        }
    }
}
