// 替身：TShock 服务器（TShockAPI 与 TerrariaApi.Server）的简易替身，不是 TShock。
// 只有 RandomForge 调用的成员，外加宿主驱动它们的入口：Commands.HandleCommand、GetDataHandlers.OnChestOpen、
// GeneralHooks.OnReloadEvent、PlayerHooks.OnPlayerPostLogin。
using System;
using System.Collections.Generic;
using System.Linq;
using Terraria;
using TShockAPI.Configuration;
using TShockAPI.Hooks;

namespace TerrariaApi.Server
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApiVersionAttribute : Attribute
    {
        public ApiVersionAttribute(int major, int minor) { }
    }

    public abstract class TerrariaPlugin : IDisposable
    {
        protected TerrariaPlugin(Main game) { }

        public virtual string Name => "None";
        public virtual string Author => "None";
        public virtual string Description => "None";
        public virtual Version Version => new Version(1, 0);

        public abstract void Initialize();

        protected virtual void Dispose(bool disposing) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace TShockAPI.Configuration
{
    public class TShockSettings
    {
        public int MaxHP = 500;
        public int MaxMP = 200;
    }

    public class TShockConfig
    {
        public TShockSettings Settings = new TShockSettings();
    }
}

namespace TShockAPI
{
    public static class TShock
    {
        public static string SavePath = "tshock";
        public static TShockConfig Config = new TShockConfig();
        public static TSPlayer[] Players = new TSPlayer[256];
    }

    public class TSPlayer
    {
        public static readonly TSPlayer All = new TSPlayer(-1) { Name = "所有人" };

        public TSPlayer(int index) { Index = index; }

        public int Index { get; }
        public string Name = "";
        public bool IsLoggedIn;
        /// <summary>权限；"*" 为超级管理员（如控制台）。</summary>
        public HashSet<string> Permissions = new HashSet<string>();

        public Player TPlayer => Main.player[Index];
        public bool Active => Index >= 0 && TPlayer.active;

        public bool HasPermission(string permission) => Permissions.Contains("*") || Permissions.Contains(permission);

        public void SendInfoMessage(string msg) => Send("信息", msg);
        public void SendSuccessMessage(string msg) => Send("成功", msg);
        public void SendErrorMessage(string msg) => Send("错误", msg);

        private void Send(string kind, string msg) => Console.WriteLine($"[{Name}·{kind}] {msg}");

        /// <summary>
        /// This stub only lowers statLife locally, unlike TShock, which sends a damage packet to
        /// the player.
        /// </summary>
        public void DamagePlayer(int damage) => TPlayer.statLife -= damage;

        /// <summary>
        /// This stub ignores the prefix argument and spawns the item with QuickSpawnItem, whereas
        /// TShock's GiveItem applies the given prefix.
        /// </summary>
        public void GiveItem(int type, int stack, int prefix = 0) => TPlayer.QuickSpawnItem(null, type, stack);
    }

    public delegate void CommandDelegate(CommandArgs args);

    public class CommandArgs
    {
        public CommandArgs(TSPlayer player, List<string> parameters) { Player = player; Parameters = parameters; }

        public TSPlayer Player { get; }
        public List<string> Parameters { get; }
    }

    public class Command
    {
        public Command(List<string> permissions, CommandDelegate cmd, params string[] names)
        {
            Permissions = permissions;
            CommandDelegate = cmd;
            Names = new List<string>(names);
        }

        public List<string> Permissions { get; }
        public CommandDelegate CommandDelegate { get; }
        public List<string> Names { get; }
    }

    public static class Commands
    {
        public static List<Command> ChatCommands = new List<Command>();

        /// <summary>宿主调用：玩家输入的一行 "/名称 参数…"。/reload 是 TShock 自带的命令，触发 GeneralHooks.ReloadEvent。</summary>
        public static bool HandleCommand(TSPlayer player, string text)
        {
            // This stub splits parameters on spaces only, unlike TShock, which also keeps quoted
            // text together as one parameter.
            var words = text.TrimStart('/').Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Count == 0) return false;
            string name = words[0].ToLower();
            words.RemoveAt(0);
            if (name == "reload")
            {
                GeneralHooks.OnReloadEvent(player);
                return true;
            }
            var command = ChatCommands.FirstOrDefault(c => c.Names.Contains(name));
            if (command == null)
            {
                player.SendErrorMessage("无效的命令，输入 /help 查看可用命令。");
                return false;
            }
            if (command.Permissions.Count > 0 && !command.Permissions.Any(player.HasPermission))
            {
                player.SendErrorMessage("你没有权限使用此命令。");
                return false;
            }
            command.CommandDelegate(new CommandArgs(player, words));
            return true;
        }
    }

    public static class GetDataHandlers
    {
        public class ChestOpenEventArgs : EventArgs
        {
            public int X;
            public int Y;
        }

        public static event EventHandler<ChestOpenEventArgs> ChestOpen;

        /// <summary>宿主调用：玩家打开物块坐标 x, y 处的宝箱。</summary>
        public static void OnChestOpen(TSPlayer player, int x, int y) => ChestOpen?.Invoke(player, new ChestOpenEventArgs { X = x, Y = y });
    }
}

namespace TShockAPI.Hooks
{
    public class ReloadEventArgs
    {
        public ReloadEventArgs(TSPlayer player) { Player = player; }

        public TSPlayer Player { get; }
    }

    public class PlayerPostLoginEventArgs
    {
        public PlayerPostLoginEventArgs(TSPlayer player) { Player = player; }

        public TSPlayer Player { get; }
    }

    public static class GeneralHooks
    {
        public static event Action<ReloadEventArgs> ReloadEvent;

        public static void OnReloadEvent(TSPlayer player) => ReloadEvent?.Invoke(new ReloadEventArgs(player));
    }

    public static class PlayerHooks
    {
        public static event Action<PlayerPostLoginEventArgs> PlayerPostLogin;

        public static void OnPlayerPostLogin(TSPlayer player) => PlayerPostLogin?.Invoke(new PlayerPostLoginEventArgs(player));
    }
}
