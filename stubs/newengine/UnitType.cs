// Stand-in for the game: a unit type as one row of the unit table (stubs/newengine/units.txt).
using System.Collections.Generic;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine {
    public class UnitType : UnitQueryI {
        public readonly string type_;
        public readonly string domain_;
        public readonly int moves_;
        public readonly int range_;
        public readonly int hits_;
        public readonly int damage_;
        public readonly int capacity_;
        public readonly int portage_;
        private readonly List<string> carries_ = new List<string>();
        public readonly bool captures_;
        public readonly string cityCombat_;
        public readonly int bombEff_;
        public readonly string morph_;
        public readonly bool seaBombard_;
        public readonly string terrain_;
        public readonly int cost_;
        // Every row of the table, for a city's choices and costs.
        private readonly List<UnitType> table_;

        /// <summary>
        /// cols: type, domain (L/S/A), moves, range in turns, hits, damage, capacity ("inf" for no
        /// limit), portage, carried types ("-" for none), captures (Y/N), city combat, bomb effect,
        /// morph type, sea bombard (Y/N), terrain letters it can enter, cost (0 = never built).
        /// </summary>
        public UnitType(string[] cols, List<UnitType> table) {
            type_ = cols[0];
            domain_ = cols[1];
            moves_ = EncodeUtil.parseInt(cols[2]);
            range_ = EncodeUtil.parseInt(cols[3]);
            hits_ = EncodeUtil.parseInt(cols[4]);
            damage_ = EncodeUtil.parseInt(cols[5]);
            capacity_ = cols[6] == "inf" ? int.MaxValue : EncodeUtil.parseInt(cols[6]);
            portage_ = EncodeUtil.parseInt(cols[7]);
            if (cols[8] != "-") carries_.AddRange(cols[8].Split(','));
            captures_ = cols[9] == "Y";
            cityCombat_ = cols[10];
            bombEff_ = EncodeUtil.parseInt(cols[11]);
            morph_ = cols[12] == "-" ? null : cols[12];
            seaBombard_ = cols[13] == "Y";
            terrain_ = cols[14];
            cost_ = EncodeUtil.parseInt(cols[15]);
            table_ = table;
        }

        public string utype() { return type_; }
        public string lsaCode() { return domain_; }
        public bool isLand() { return domain_ == "L" && !isCity(); }
        public bool isAir() { return domain_ == "A"; }
        public bool isCity() { return type_ == "CI"; }
        public int mvs() { return moves_; }
        public int mvr() { return range_; }
        public int maxHits() { return hits_; }
        public int damage() { return damage_; }
        public int capacity() { return capacity_; }
        public int portage() { return portage_; }
        public int bombEff() { return bombEff_; }
        public string cityCombat() { return cityCombat_; }
        public string morphAType() { return morph_; }
        public bool canCityCapture() { return captures_; }
        public bool canSeaBombardAttack() { return seaBombard_; }
        public bool canTransport(string utype) { return carries_.Contains(utype); }
        public bool canMove(string terrain) { return terrain != null && terrain.Length == 1 && terrain_.Contains(terrain); }

        /// <summary>
        /// For a city, every type with a cost; nothing for other types.
        /// </summary>
        public List<string> produceables() {
            List<string> list = new List<string>();
            if (!isCity()) return list;
            for (int i = 0; i < table_.Count; i++) {
                if (!table_[i].isCity() && table_[i].cost_ > 0) list.Add(table_[i].type_);
            }
            return list;
        }

        public int initProduce(string utype) {
            for (int i = 0; i < table_.Count; i++) {
                if (table_[i].type_ == utype) return table_[i].cost_;
            }
            return 0;
        }

        /// <summary>
        /// Continuing a type costs what starting it does; the first unit only takes a turn longer.
        /// </summary>
        public int contProduce(string utype) {
            return initProduce(utype);
        }
    }
}
