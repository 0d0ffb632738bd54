// Stand-in for the game's AI SDK: a unit, and a city as the unit that produces others. The game
// stand-in creates them and moves them; players read them.
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.proc;

namespace com.zennedex.empire.common.game.unit {
    public class CUnit {
        public readonly uint gid_;
        public int owner_;
        public string utype_;
        public string name_;
        public UnitQueryI entry_;
        /// <summary>
        /// Ids of the units this one carries.
        /// </summary>
        public readonly List<uint> cunits_ = new List<uint>();
        /// <summary>
        /// Id of the carrier or city holding this unit, 0 for none.
        /// </summary>
        public uint host_ = 0;
        public int dmg_ = 0;
        public int rmvs_ = 0;
        public int rmvr_ = 0;
        public int level_ = 0;
        public int readiness_ = 100;
        public COrder ord_ = new COrder("NO");
        public int x_;
        public int y_;

        public CUnit(uint gid, int owner, string utype, UnitQueryI entry, int x, int y) {
            gid_ = gid;
            owner_ = owner;
            utype_ = utype;
            entry_ = entry;
            x_ = x;
            y_ = y;
            name_ = utype + "#" + gid;
            rmvs_ = entry.mvs();
            rmvr_ = entry.mvr();
        }

        /// <summary>
        /// A new object each call, so a caller may keep it while the unit moves on.
        /// </summary>
        public CLoc getLoc() {
            return new CLoc(x_, y_);
        }

        public bool hasLoad() {
            return cunits_.Count > 0;
        }

        /// <summary>
        /// Capacity shrinks with damage in proportion to the hits lost.
        /// </summary>
        public int realCapacity() {
            int cap = entry_.capacity();
            if (cap == int.MaxValue) return cap;
            return cap * (entry_.maxHits() - dmg_) / entry_.maxHits();
        }

        /// <summary>
        /// Half of the hits or more are lost.
        /// </summary>
        public bool isCrippled() {
            return dmg_ * 2 >= entry_.maxHits();
        }

        public override string ToString() {
            return name_;
        }
    }

    public class CProducerUnit : CUnit {
        public string producing_ = "CNUT";
        public int turnsToCompletion_ = 0;
        public string specialty_ = "";
        public int efficiency_ = 100;

        public CProducerUnit(uint gid, int owner, string name, UnitQueryI entry, int x, int y)
            : base(gid, owner, "CI", entry, x, y) {
            name_ = name;
        }
    }
}
