/*
 * Sets up a fresh server state for each xUnit test of the plugin. The constructor gives every test
 * its own temp directory with a tshock folder, captures console output, clears chat commands,
 * creates a world, and puts player 0 in it, logged in with all permissions. A test calls Start,
 * optionally writing a config first, then drives play with Type and Tick. Dispose unloads the
 * plugin and points the console back at standard output.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Terraria;
using TShockAPI;
using Xunit;

// 服务器状态是静态的：测试逐个运行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RandomForge.Tests
{
    /// <summary>
    /// 每个测试：新的工作目录（含 tshock/）、新的世界和一名已登录的玩家；
    /// 插件像服务器那样加载（构造、Initialize），控制台输出收集在 Output 里。
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        /// <summary>
        /// A relative path, so it resolves inside the directory the constructor makes current.
        /// </summary>
        protected const string ConfigFile = "tshock/RandomForge.json";
        protected readonly StringWriter Output = new StringWriter();
        protected readonly Main Game;
        protected readonly TSPlayer Ply;
        protected RandomForge Plugin;

        protected ServerTest()
        {
            string dir = Path.Combine(Path.GetTempPath(), "randomforge-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "tshock"));
            // The current directory is process-wide, so this relies on tests running one at a
            // time.
            Directory.SetCurrentDirectory(dir);
            Console.SetOut(Output);
            // Drops commands registered by an earlier test's plugin.
            Commands.ChatCommands.Clear();
            Game = new Main();
            Me.active = true;
            // Centre of tile (100, 60) at 16 pixels per tile: 100*16+8 = 1608 and 60*16+8 = 968.
            Me.Center = new Vector2(100 * 16 + 8, 60 * 16 + 8);
            Ply = TShock.Players[0] = new TSPlayer(0) { Name = "玩家", IsLoggedIn = true, Permissions = { "*" } };
        }

        protected static Player Me => Main.player[0];

        /// <summary>像服主那样写好 RandomForge.json（edit 在默认配置上修改），再加载插件。</summary>
        protected void Start(Action<RandomForgeConfig> edit = null)
        {
            // Without edit, no config file is written here.
            if (edit != null) WriteConfig(edit);
            Plugin = new RandomForge(Game);
            Plugin.Initialize();
        }

        protected static void WriteConfig(Action<RandomForgeConfig> edit)
        {
            var config = new RandomForgeConfig();
            edit(config);
            File.WriteAllText(ConfigFile, JsonConvert.SerializeObject(config, Formatting.Indented));
        }

        protected static JObject SavedConfig() => JObject.Parse(File.ReadAllText(ConfigFile));

        protected void Type(string line) => Commands.HandleCommand(Ply, line);

        /// <summary>服务器更新 count 次，玩家走动或站立。</summary>
        protected void Tick(bool moving, int count = 1)
        {
            // Velocity is set once and holds for all count updates.
            Me.velocity = new Vector2(moving ? 3f : 0f, 0f);
            for (int i = 0; i < count; i++) Game.Update();
        }

        /// <summary>只留名为 name 的权重（为 1），其余为 0。</summary>
        protected static T Only<T>(string name) where T : new()
        {
            var weights = new T();
            // Each property gets a boxed int, so every property must accept an int. A name that
            // matches no property leaves all weights at 0.
            foreach (var property in typeof(T).GetProperties()) property.SetValue(weights, property.Name == name ? 1 : 0);
            return weights;
        }

        /// <summary>走动的玩家每次更新必定遇到 kind 类事件。</summary>
        protected static void Certain(RandomForgeConfig config, string kind)
        {
            // Chance 100 and cooldown 0 make an event fire on each update, and the weights leave
            // kind as the only one that can be picked.
            config.Mayhem.Probability.GlobalChancePercent = 100;
            config.Mayhem.Probability.CooldownSeconds = 0;
            config.Mayhem.Probability.Weights = Only<RandomMayhem.EventWeights>(kind);
        }

        public void Dispose()
        {
            // Plugin is null if Start was never called.
            Plugin?.Dispose();
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }
    }
}
