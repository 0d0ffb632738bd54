// Stand-in for the game's AI SDK: the base of every AI player. It keeps the player's view of the
// world (lists refreshed from the game after every event and command), looks objects up in it, and
// forwards what goes to the game through the four interfaces.
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.player;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.common.player {
    public abstract class AIPlayerData : AIPlayer {
        public const string GENERAL_FILE_NAME = "GFILE";
        public const string GENERAL_NAME = "GNAME";
        public const string IMMUNE = "IMMUNE";
        private const string POSITION_ATTR = "POS";
        private const string BASE_TAG = "AIPD";
        private const string NAME_ATTR = "NAME";
        private static readonly CMTRandom nameRandom_ = new CMTRandom();

        public readonly int position_;
        public readonly CSubLog realLog_;
        public string pname_ = "";
        public int curturn_ = 0;
        public int numPlayers_ = 0;
        public readonly AIQueryI query_;
        public readonly AICheatI cheat_;
        private readonly AIEventInterfaceI aiEvent_;
        private readonly AICommandInterfaceI command_;
        public readonly CMTRandom random_;
        public CMap map_;
        public CMapUtil mapUtil_;
        public CGameRules gameRules_;
        public int rdWeight_ = 0;
        public readonly List<CPlayer> players_ = new List<CPlayer>();
        public readonly List<CProducerUnit> cities_ = new List<CProducerUnit>();
        public readonly List<CProducerUnit> knownCitiesVec_ = new List<CProducerUnit>();
        public readonly List<CUnit> units_ = new List<CUnit>();
        public readonly List<CUnit> spots_ = new List<CUnit>();
        /// <summary>
        /// A unit the game left where it may not stay; ejectFlyover resolves it.
        /// </summary>
        public CUnit foUnit_ = null;

        protected AIPlayerData(int position, string logpath, string logname, AIEventInterfaceI aiEvent,
            AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel) {
            position_ = position;
            realLog_ = new CSubLog(Path.Combine(logpath, logname), logLevel);
            aiEvent_ = aiEvent;
            command_ = command;
            query_ = query;
            cheat_ = cheat;
            random_ = new CMTRandom(query.randomSeed(position));
            refresh();
        }

        /// <summary>
        /// Restores the base's own part: bin stands on the player's element, whose first child is
        /// the base's; the caller reads the children after it.
        /// </summary>
        protected AIPlayerData(int position, string logpath, string logname, Dictionary<string, string> caMap,
            CEncodedObjectInputBufferI bin, AIEventInterfaceI aiEvent, AICommandInterfaceI command, AIQueryI query,
            AICheatI cheat, int logLevel)
            : this(position, logpath, logname, aiEvent, command, query, cheat, logLevel) {
            bin.firstChild();
            bin.nextTag(BASE_TAG);
            pname_ = bin.getAttributes()[NAME_ATTR];
            bin.endTag(BASE_TAG);
        }

        protected abstract void runTurn();

        public abstract void encodeInternal(CEncodedObjectOutputBufferI output);

        /// <summary>
        /// The game's call for this player's turn; called again for the same turn after a hold.
        /// The lists are brought up to date after the events the turn polls first.
        /// </summary>
        public void playTurn(int turn) {
            curturn_ = turn;
            try {
                runTurn();
            } finally {
                realLog_.flush();
            }
        }

        public virtual void processEvent(CGameEvent ge, CSubLog logger) {
            logger.info("Event " + ge.type_ + " " + ge.gid_);
            if (ge.type_ == "DOE" && foUnit_ != null && foUnit_.gid_ == ge.gid_) foUnit_ = null;
        }

        public virtual void aiRestored(CStateEvent cse) {
            curturn_ = cse.turn_;
            refresh();
            realLog_.flush();
        }

        protected void encodeAttr(CEncodedObjectOutputBufferI output) {
            output.addAttr(POSITION_ATTR, position_.ToString());
        }

        protected void encodeChildren(CEncodedObjectOutputBufferI output) {
            output.openObject(BASE_TAG);
            output.addAttr(NAME_ATTR, pname_);
            output.objectEnd();
        }

        /// <summary>
        /// Hands every queued event to processEvent; true when the game wants the turn held. The
        /// lists change only after the last event, so a dead object whose event is still to come
        /// can be found meanwhile.
        /// </summary>
        protected bool pollAllEvents() {
            List<CGameEvent> events = aiEvent_.takeEvents(position_);
            for (int i = 0; i < events.Count; i++) processEvent(events[i], realLog_);
            if (events.Count > 0) refresh();
            return aiEvent_.holdRequested(position_);
        }

        protected void ackHold() {
            realLog_.info("Holding turn " + curturn_);
            aiEvent_.ackHold(position_);
        }

        protected void setProgress(uint progress) {
            aiEvent_.setProgress(position_, progress);
        }

        protected void sendMessage(int toPosition, string text) {
            command_.sendMessage(position_, toPosition, text);
        }

        public void ejectFlyover() {
            if (foUnit_ == null) return;
            command_.ejectFlyover(position_, foUnit_.gid_);
            foUnit_ = null;
            refresh();
        }

        public CUnit getUnit(uint gid) {
            return find(units_, gid);
        }

        /// <summary>
        /// Own and seen units; with inside also units the player cannot see, such as those in a
        /// foreign city.
        /// </summary>
        public CUnit getUnitById(uint gid, bool inside) {
            CUnit u = find(units_, gid);
            if (u == null) u = find(spots_, gid);
            if (u == null && inside) u = cheat_.getAnyUnit(position_, gid);
            return u;
        }

        public CUnit getObjectById(uint gid) {
            CUnit u = find(units_, gid);
            if (u == null) u = findCity(cities_, gid);
            if (u == null) u = findCity(knownCitiesVec_, gid);
            if (u == null) u = find(spots_, gid);
            return u;
        }

        public CUnit getSpot(uint gid) {
            return find(spots_, gid);
        }

        public CProducerUnit getCity(uint gid) {
            CProducerUnit c = findCity(cities_, gid);
            if (c == null) c = findCity(knownCitiesVec_, gid);
            return c;
        }

        public CProducerUnit getAllKnownCityById(uint gid) {
            return findCity(knownCitiesVec_, gid);
        }

        /// <summary>
        /// The known city on loc, else the first uncarried unit there.
        /// </summary>
        public CUnit getHostAtLoc(CLoc loc, string code, int level) {
            for (int i = 0; i < knownCitiesVec_.Count; i++) {
                if (knownCitiesVec_[i].getLoc().areEqual(loc)) return knownCitiesVec_[i];
            }
            CUnit u = firstAt(units_, loc);
            if (u == null) u = firstAt(spots_, loc);
            return u;
        }

        public int countUnits(string utype) {
            int n = 0;
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].utype_ == utype) n++;
            }
            return n;
        }

        protected int numHumans() {
            int n = 0;
            for (int i = 0; i < players_.Count; i++) {
                if (players_[i].isEvilHuman()) n++;
            }
            return n;
        }

        public int mv_cost(CLoc loc, int level, CUnit unit) {
            return query_.mvCost(position_, loc, level, unit.gid_);
        }

        protected bool isSea(string terrain) {
            return terrain == "S" || terrain == "A";
        }

        protected bool isLand(string terrain) {
            return terrain == "L" || terrain == "R" || terrain == "V" || terrain == "F" || terrain == "C";
        }

        public void setProduction(uint cityGid, string utype) {
            command_.setProduction(position_, cityGid, utype);
        }

        public string setAndExecuteUnitOrder(uint gid, COrder order) {
            string result = command_.executeOrder(position_, gid, order);
            refresh();
            return result;
        }

        public void disbandUnit(uint gid) {
            command_.disbandUnit(position_, gid);
            refresh();
        }

        public static CDLLInfo getGeneralNameHint() {
            return new CDLLInfo(GENERAL_NAME, "General Name", "Name of the leader", "NULL");
        }

        public static CDLLInfo getImuuneDrainHint() {
            return new CDLLBoolHintInfo(IMMUNE, "Immune to Drain", "Production is not drained", false);
        }

        public static CDLLInfo getGeneralFileNameHint() {
            return new CDLLInfo(GENERAL_FILE_NAME, "General Name File", "File of leader names, one a line", "NULL");
        }

        /// <summary>
        /// A random non-blank line of file, or null when there is none.
        /// </summary>
        public static string getRandomNameFromFile(string file) {
            if (file == null || file == "NULL" || !File.Exists(file)) return null;
            string[] lines = File.ReadAllLines(file);
            List<string> names = new List<string>();
            for (int i = 0; i < lines.Length; i++) {
                if (lines[i].Trim().Length > 0) names.Add(lines[i].Trim());
            }
            if (names.Count == 0) return null;
            return names[nameRandom_.nextInt(names.Count)];
        }

        private void refresh() {
            map_ = query_.getMap(position_);
            mapUtil_ = new CMapUtil(map_.width_, map_.height_);
            gameRules_ = query_.getGameRules();
            players_.Clear();
            List<CPlayer> players = query_.getPlayers();
            for (int i = 0; i < players.Count; i++) players_.Add(players[i]);
            numPlayers_ = players_.Count;
            query_.fillLists(position_, units_, cities_, knownCitiesVec_, spots_);
            rdWeight_ = query_.drainWeight(position_);
        }

        private static CUnit find(List<CUnit> list, uint gid) {
            for (int i = 0; i < list.Count; i++) {
                if (list[i].gid_ == gid) return list[i];
            }
            return null;
        }

        private static CProducerUnit findCity(List<CProducerUnit> list, uint gid) {
            for (int i = 0; i < list.Count; i++) {
                if (list[i].gid_ == gid) return list[i];
            }
            return null;
        }

        private static CUnit firstAt(List<CUnit> list, CLoc loc) {
            for (int i = 0; i < list.Count; i++) {
                if (list[i].host_ == 0 && list[i].getLoc().areEqual(loc)) return list[i];
            }
            return null;
        }
    }
}
