/*
 * OverlayBlock names seven overlay panels, and ApplySessionMask turns a set of hidden blocks into
 * a cloned OverlayConfig whose matching Show flags are set to false. The switch maps each block to
 * exactly one flag. Flags for blocks absent from the set keep the values the clone received, so an
 * empty set yields an unaltered clone.
 */
using System.Collections.Generic;
using Logiciel_Assistant_LOL.Models;

namespace Logiciel_Assistant_LOL.Services
{
    public enum OverlayBlock
    {
        GoldDiff,
        EnemyTracker,
        Todo,
        Stats,
        Comeback,
        PathList,
        ItemBuild,
    }

    public static class OverlayBlocks
    {
        /// <summary>
        /// Copie de <paramref name="cfg"/> où chaque bloc masqué pour la partie (✕) est éteint ;
        /// <paramref name="cfg"/> n'est pas modifiée.
        /// </summary>
        public static OverlayConfig ApplySessionMask(OverlayConfig cfg, IReadOnlySet<OverlayBlock> hidden)
        {
            var masked = cfg.Clone();
            foreach (var block in hidden)
            {
                // Masking only switches flags off; a value outside the seven named cases, such as
                // a cast integer, matches no case and changes nothing.
                switch (block)
                {
                    case OverlayBlock.GoldDiff: masked.ShowGoldDiff = false; break;
                    case OverlayBlock.EnemyTracker: masked.ShowEnemyTracker = false; break;
                    case OverlayBlock.Todo: masked.ShowTodoPanel = false; break;
                    case OverlayBlock.Stats: masked.ShowStatsPanel = false; break;
                    case OverlayBlock.Comeback: masked.ShowComebackPanel = false; break;
                    case OverlayBlock.PathList: masked.ShowPathList = false; break;
                    case OverlayBlock.ItemBuild: masked.ShowItemBuild = false; break;
                }
            }
            return masked;
        }
    }
}
