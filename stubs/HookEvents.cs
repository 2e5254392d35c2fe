// 替身：TShock 服务器中 OTAPI 钩子（HookEvents.Terraria）的简易替身，不是 OTAPI。
// 钩子是公开的委托字段：插件用 += / -= 挂上、卸下，Terraria 替身在对应方法里调用它们。
using System;

namespace HookEvents.Terraria
{
    public class HookEventArgs
    {
        /// <summary>为 false 时，原方法不再执行。</summary>
        public bool ContinueExecution = true;
    }

    public static class Main
    {
        public class UpdateEventArgs : HookEventArgs { }

        public static Action<object, UpdateEventArgs> Update;
    }

    public static class WorldGen
    {
        public class KillTileEventArgs : HookEventArgs
        {
            public int i;
            public int j;
            public bool fail;
            public bool effectOnly;
            public bool noItem;
            /// <summary>不经过钩子的原方法。</summary>
            public Action<int, int, bool, bool, bool> OriginalMethod;
        }

        public static Action<object, KillTileEventArgs> KillTile;
    }

    public static class NPC
    {
        public class NPCLootEventArgs : HookEventArgs { }

        public static Action<global::Terraria.NPC, NPCLootEventArgs> NPCLoot;
    }

    public static class Projectile
    {
        public class SetFishingCheckResultsEventArgs : HookEventArgs
        {
            public global::Terraria.DataStructures.FishingAttempt fisher;
        }

        public class AI_061_FishingBobber_GiveItemToPlayerEventArgs : HookEventArgs
        {
            public int itemType;
        }

        public static Action<object, SetFishingCheckResultsEventArgs> SetFishingCheckResults;
        public static Action<global::Terraria.Projectile, AI_061_FishingBobber_GiveItemToPlayerEventArgs> AI_061_FishingBobber_GiveItemToPlayer;
    }
}
