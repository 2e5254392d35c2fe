/*
 * Checks the plugin's lifecycle around its hooks: /reload applying an edited config file, the
 * first-login hint, the invest command and its three names, the gift timer, and Dispose leaving
 * every stub entry point unhooked.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Terraria;
using TShockAPI;
using TShockAPI.Hooks;
using Xunit;

namespace RandomForge.Tests
{
    public class PluginTests : ServerTest
    {
        [Fact]
        public void ReloadReadsTheEditedFileAndTellsThePlayer()
        {
            // The chance is 0 at start, so the buff after /reload can only come from the rewritten
            // file.
            Start(c => c.Mayhem.Probability.GlobalChancePercent = 0);
            WriteConfig(c => { Certain(c, "Buff"); c.Mayhem.Message.FirstLogin = "新提示"; });

            Type("/reload");
            Tick(true);
            PlayerHooks.OnPlayerPostLogin(Ply);

            string output = Output.ToString();
            Assert.Contains("[玩家·成功] [RandomForge] 配置已重载", output);
            Assert.Contains(Me.buffType, b => b > 0);
            Assert.Contains("[玩家·信息] 新提示", output);
        }

        [Fact]
        public void LoginHintOnlyWhileEnabled()
        {
            Start(c => c.Mayhem.Message.FirstLogin = "提示一");
            PlayerHooks.OnPlayerPostLogin(Ply);
            WriteConfig(c => { c.Mayhem.Plugin.Enabled = false; c.Mayhem.Message.FirstLogin = "提示二"; });
            Type("/reload");
            PlayerHooks.OnPlayerPostLogin(Ply);

            Assert.Contains("提示一", Output.ToString());
            Assert.DoesNotContain("提示二", Output.ToString());
        }

        [Fact]
        public void InvestGivesLightCopperPickaxeUnlessFullOrDisabled()
        {
            Start();
            // Filling slot 0 sends the pickaxe to slot 1, where it is checked as type 3509, prefix
            // 15, stack 1.
            Me.inventory[0].SetDefaults(3);

            Type("/请求投资");
            Assert.Equal((3509, 15, 1), (Me.inventory[1].type, Me.inventory[1].prefix, Me.inventory[1].stack));
            Assert.Contains("投资成功", Output.ToString());

            // This fills slots 0–49, the 50 slots the stub's QuickSpawnItem searches.
            for (int i = 0; i < 50; i++) Me.inventory[i].SetDefaults(3);
            Type("/touzi");
            Assert.Contains("背包空间不足", Output.ToString());

            WriteConfig(c => c.Mayhem.Plugin.Enabled = false);
            Type("/reload");
            // Slot 0 is emptied first, so any item given despite the disabled plugin would show up
            // there.
            Me.inventory[0].SetDefaults(0);
            Type("/invest");
            Assert.Contains("插件未启用", Output.ToString());
            Assert.Equal(0, Me.inventory[0].type);
        }

        [Fact]
        public void GiftTimerGivesEveryLoggedInPlayerARandomItem()
        {
            Start(c => { c.Mayhem.Plugin.Enabled = false; c.Gift.IntervalMinutes = 1; c.Gift.ItemCount = 3; });

            var clock = Stopwatch.StartNew();
            // Polls for up to 75 seconds, which is 15 past the one-minute interval, calling
            // Game.Update and sleeping 50 ms between calls. With ItemCount 3, the gift arrives as
            // one stack of 3.
            while (Me.inventory[0].type == 0 && clock.Elapsed < TimeSpan.FromSeconds(75))
            {
                Game.Update();
                Thread.Sleep(50);
            }

            Assert.Equal(3, Me.inventory[0].stack);
            Assert.Contains("随机礼物发放！你获得了：", Output.ToString());
        }

        [Fact]
        public void UnloadRemovesEveryHook()
        {
            Start(c => { Certain(c, "Buff"); c.Mancer.Tile.Chance = 1; c.Mancer.Chest.ReplaceOriginal = true; });

            // After Dispose, every entry point below must behave as the stub alone does.
            Plugin.Dispose();
            Plugin = null;
            Output.GetStringBuilder().Clear();
            Main.chest[0] = new Chest { x = 104, y = 60 };
            Tick(true);
            WorldGen.PlaceTile(100, 62, 0);
            WorldGen.KillTile(100, 62);
            GetDataHandlers.OnChestOpen(Ply, 104, 60);
            Main.npc[NPC.NewNPC(null, 1600, 960, 1)].Kill();
            int sonar = new Projectile().FishingCatch(Me, 2290);
            GeneralHooks.OnReloadEvent(Ply);
            PlayerHooks.OnPlayerPostLogin(Ply);

            Assert.Equal("", Output.ToString());
            // With no hooks, the catch stays 2290 in both the sonar value and slot 0, and the
            // chest stays empty. The 2 world items are the dirt's own item 2 and the copper coin
            // from killing the non-boss type 1.
            Assert.Equal(2290, sonar);
            Assert.Equal(2290, Me.inventory[0].type);
            Assert.Equal(0, Main.chest[0].item[0].type);
            Assert.Equal(2, Main.item.Count(i => i.active));
        }
    }
}
