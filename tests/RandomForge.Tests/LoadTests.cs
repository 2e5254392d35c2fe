/*
 * Checks config loading. A first Start writes defaults into the three sections 随机事件, 随机掉落 and
 * 随机礼物, and older split files under tshock/ are merged into those sections. An unreadable file is
 * reported, copied to ConfigFile + ".bak", and replaced by defaults.
 */
using System.IO;
using Xunit;

namespace RandomForge.Tests
{
    public class LoadTests : ServerTest
    {
        [Fact]
        public void FirstLoadWritesDefaultsWithThreeSections()
        {
            Start();

            var saved = SavedConfig();
            Assert.Equal(1.5, (double)saved["随机事件"]["概率设置"]["全局触发概率_百分比"]);
            Assert.Equal(0.25, (double)saved["随机掉落"]["物块破坏随机"]["掉落概率"]);
            Assert.Equal(5, (int)saved["随机礼物"]["间隔分钟"]);
        }

        [Fact]
        public void OldSplitFilesAreMergedIntoRandomForgeJson()
        {
            // Each old file maps to one section: RandomMayhem.json to 随机事件, RandomMancer.json to
            // 随机掉落, and 随机礼物.json to 随机礼物.
            File.WriteAllText("tshock/RandomMayhem.json", "{\"消息设置\":{\"首次登录提示\":\"旧提示\"},\"物品变化设置\":{\"物品黑名单_ID列表\":[5]}}");
            File.WriteAllText("tshock/RandomMancer.json", "{\"允许随机掉落钱币\":false}");
            File.WriteAllText("tshock/随机礼物.json", "{\"间隔分钟\":9}");

            Start();

            var saved = SavedConfig();
            Assert.Equal("旧提示", (string)saved["随机事件"]["消息设置"]["首次登录提示"]);
            Assert.False((bool)saved["随机掉落"]["允许随机掉落钱币"]);
            Assert.Equal(9, (int)saved["随机礼物"]["间隔分钟"]);
            Assert.Equal("[5]", saved["随机事件"]["物品变化设置"]["物品黑名单_ID列表"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void BrokenFileGivesMessageAndDefaults()
        {
            File.WriteAllText(ConfigFile, "{ 这不是 JSON");

            Start();

            Assert.Contains("配置读取失败", Output.ToString());
            Assert.Equal(5, (int)SavedConfig()["随机礼物"]["间隔分钟"]);
            // The .bak copy keeps the broken text byte for byte.
            Assert.Equal("{ 这不是 JSON", File.ReadAllText(ConfigFile + ".bak"));
        }
    }
}
