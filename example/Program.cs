// 示例服务器：扮演 TShock 的角色（加载插件、一名已登录的玩家、逐行读取输入），让每项功能都能在终端里运行。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Terraria;
using TShockAPI;
using TShockAPI.Hooks;

// Loads the plugin, builds a small world with a dirt floor and a stocked chest, and sets up one
// logged-in player with full rights. It then reads console lines until input ends or the user
// types quit. Keywords drive game updates, tile digging, NPC kills, chest opening, fishing and
// status dumps, and any line starting with "/" goes to the command handler. Initialize runs before
// the post-login hook and the input loop, so any handlers it subscribes receive the events fired
// there.
Directory.CreateDirectory(TShock.SavePath);
var main = new Main();
var plugin = new RandomForge.RandomForge(main);
plugin.Initialize();

// 小世界：出生点 (100, 60) 脚下是泥土地面，旁边一个宝箱
for (int x = 0; x < Main.maxTilesX; x++) for (int y = 62; y < Main.maxTilesY; y++) WorldGen.PlaceTile(x, y, 0);
// The chest takes slot 0 of Main.chest, and "open" later reports the chest's tile position (104,
// 60) back through the chest-open event.
var chest = Main.chest[0] = new Chest { x = 104, y = 60 };
chest.item[0].SetDefaults(9); chest.item[0].stack = 20;
chest.item[1].SetDefaults(8); chest.item[1].stack = 5;
chest.item[2].SetDefaults(71); chest.item[2].stack = 30;
Console.WriteLine($"世界 {Main.maxTilesX}x{Main.maxTilesY}，地面从 y=62 开始（泥土），宝箱在 ({chest.x}, {chest.y})。");

// 一名玩家加入：站在地面上，已登录，拥有管理员权限（如同 TShock 控制台）
var me = Main.player[0];
me.active = true;
// The X value 100*16+8 is the middle of tile column 100. The Y value 971 is 21 pixels above the
// top edge of row 62 (62*16 = 992), where the dirt begins.
me.Center = new Vector2(100 * 16 + 8, 62 * 16 - 21);
me.statLife = me.statLifeMax = 100;
me.statMana = me.statManaMax = 20;
// The "*" permission makes HasPermission true for every permission, so every registered command
// passes the permission check.
var ply = TShock.Players[0] = new TSPlayer(0) { Name = "玩家", IsLoggedIn = true, Permissions = { "*" } };
Console.WriteLine("玩家 已登录，站在 (100, 61)。");
PlayerHooks.OnPlayerPostLogin(ply);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    // The count defaults to 1 when there is no second word or it is not an integer. For example,
    // "walk 5" gives 5 and "walk x" gives 1.
    int n = words.Length > 1 && int.TryParse(words[1], out int v) ? v : 1;
    switch (words[0])
    {
        case "quit":
            plugin.Dispose();
            Console.WriteLine("插件已卸载。");
            return;
        case "walk":
        case "stand":
            // The velocity is 3 per update for walk and 0 for stand. Resetting it afterwards keeps
            // later updates from moving the player.
            me.velocity = new Vector2(words[0] == "walk" ? 3f : 0f, 0f);
            for (int i = 0; i < n; i++) main.Update();
            me.velocity = default;
            Console.WriteLine($"{(words[0] == "walk" ? "走动" : "站立")}了 {n} 次更新。");
            break;
        case "wait":
            var end = DateTime.Now.AddSeconds(n);
            // The loop runs on wall-clock time, with a 16 ms sleep plus the update's own time per
            // pass, so "wait 2" runs somewhat fewer than 125 updates.
            while (DateTime.Now < end) { main.Update(); Thread.Sleep(16); }
            Console.WriteLine($"等待了 {n} 秒。");
            break;
        case "dig":
            // These are tile coordinates, taken from the second and third words.
            int tx = int.Parse(words[1]), ty = int.Parse(words[2]);
            string tileDrops = DropsOf(() => WorldGen.KillTile(tx, ty));
            Console.WriteLine($"破坏物块 ({tx}, {ty})：{(Main.tile[tx, ty].active() ? "仍在" : "已消失")}；掉落：{tileDrops}");
            break;
        case "kill":
            // The second word is used as the NPC type, and the NPC spawns 48 pixels (three tiles)
            // to the player's right at the same height.
            var npc = Main.npc[NPC.NewNPC(null, (int)me.Center.X + 48, (int)me.Center.Y, n)];
            string npcDrops = DropsOf(npc.Kill);
            Console.WriteLine($"生物 {n}{(npc.boss ? "（Boss）" : "")} 死亡；掉落：{npcDrops}");
            break;
        case "open":
            GetDataHandlers.OnChestOpen(ply, chest.x, chest.y);
            Console.WriteLine("宝箱内容：" + List(chest.item));
            break;
        case "fish":
            // The second word is passed to FishingCatch with the player. The returned number is
            // printed as an item type.
            int sonar = new Projectile().FishingCatch(me, n);
            Console.WriteLine($"钓到了东西，声纳显示 {Name(sonar)}；背包：{List(me.inventory)}");
            break;
        case "look":
            Console.WriteLine("背包：" + List(me.inventory));
            Console.WriteLine($"生命 {me.statLife}/{me.statLifeMax}，魔力 {me.statMana}/{me.statManaMax}");
            // Empty buff slots (type 0) are skipped. The time is divided by 60, so a buffTime of
            // 600 shows as 10 seconds.
            Console.WriteLine("增益：" + string.Join("，", me.buffType.Select((b, i) => b == 0 ? null : $"{b}（{me.buffTime[i] / 60} 秒）").Where(s => s != null)));
            Console.WriteLine("地上物品：" + string.Join("，", Main.item.Where(i => i.active).Select(i => $"{i.Name} x{i.stack} @{Pos(i)}")));
            Console.WriteLine("生物：" + string.Join("，", Main.npc.Where(p => p.active).Select(p => $"{p.netID}{(p.boss ? "（Boss）" : p.townNPC ? "（城镇）" : p.friendly ? "（友好）" : "")} @{Pos(p)} 目标 {p.target}")));
            Console.WriteLine("弹幕：" + string.Join("，", Main.projectile.Where(p => p.active).Select(p => $"{p.type} @{Pos(p)}")));
            int meteorite = 0;
            // This walks every tile of the map and counts the active ones of type 37 for the
            // report.
            foreach (var tile in Main.tile) if (tile.active() && tile.type == 37) meteorite++;
            Console.WriteLine($"下雨 {Main.raining}（剩余 {Main.rainTime / 60} 秒，强度 {Main.maxRaining}），风 {Main.windSpeedTarget}，沙尘暴 {Main.sandstormHappening}，流星雨 {WorldGen.meteorShower}，陨石块 {meteorite}");
            break;
        default:
            // The whole trimmed line, slash included, is handed on, and the handler strips the
            // slash itself.
            if (line.TrimStart().StartsWith("/")) Commands.HandleCommand(ply, line.Trim());
            else Console.WriteLine("未知的输入。可用：/命令、walk N、stand N、wait S、dig X Y、kill ID、open、fish ID、look、quit");
            break;
    }
}

// A throwaway Item is set to the type only to read its display name, giving text such as
// "Name(9)".
static string Name(int type)
{
    var item = new Item();
    item.SetDefaults(type);
    return $"{item.Name}({type})";
}

static string List(IEnumerable<Item> items)
{
    // Slots with type 0 are dropped. A nonzero prefix is appended, and an empty result becomes
    // "（无）".
    var text = string.Join("，", items.Where(i => i.type > 0).Select(i => $"{Name(i.type)} x{i.stack}{(i.prefix > 0 ? $" 修饰词{i.prefix}" : "")}"));
    return text.Length > 0 ? text : "（无）";
}

// 物品不会被捡起，新掉落的物品总排在已有物品之后
static string DropsOf(Action action)
{
    // If 3 items are active beforehand, the drops are read from Main.item[3] onward. Only entries
    // still active after the action are listed.
    int before = Main.item.Count(i => i.active);
    action();
    return List(Main.item.Skip(before).Where(i => i.active));
}

// Pixel centres are divided by 16 and truncated, so (1608, 971) becomes tile (100, 60).
static string Pos(Entity e) => $"({(int)(e.Center.X / 16)}, {(int)(e.Center.Y / 16)})";
