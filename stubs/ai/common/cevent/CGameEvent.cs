// Stand-in for the game's AI SDK: the events the game sends a player.
using System.Collections.Generic;
using com.zennedex.empire.common.game.proc;

namespace com.zennedex.empire.ai.common.cevent {
    public class CGameEvent {
        public readonly string type_;
        public readonly uint gid_;

        public CGameEvent(string type, uint gid) {
            type_ = type;
            gid_ = gid;
        }
    }

    public class CStartTurn : CGameEvent {
        public readonly List<CProductionReportData> prodData_;

        public CStartTurn(List<CProductionReportData> prodData) : base("STE", 0) {
            prodData_ = prodData;
        }
    }

    /// <summary>
    /// Handed to a player once the game has restored it.
    /// </summary>
    public class CStateEvent {
        public readonly int turn_;

        public CStateEvent(int turn) {
            turn_ = turn;
        }
    }
}
