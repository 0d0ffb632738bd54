// Stand-in for the game: one seat, and the four SDK interfaces through which its AI player talks to
// the game. It keeps what the seat has seen, the events waiting for it, the hold the game asked for
// and a tally of the orders it gave, and tells what happens to it.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.player;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;

namespace com.zennedex.empire.newengine {
    public class Seat : AIEventInterfaceI, AICommandInterfaceI, AIQueryI, AICheatI {
        private readonly Game game_;
        public readonly CPlayer player_;
        public readonly int position_;
        public readonly bool human_;
        public readonly string logName_;
        public readonly bool[,] seen_;
        private readonly CMap map_;
        public AIPlayerData ai_ = null;
        public bool immune_ = false;
        public readonly List<CGameEvent> events_ = new List<CGameEvent>();
        public readonly List<string> messages_ = new List<string>();
        public bool held_ = false;
        public uint progress_ = 0;
        private int holdAtPoll_ = 0;
        private int polls_ = 0;
        // "code result" of each order given this turn, with its count, in first-given order.
        private readonly Dictionary<string, int> orders_ = new Dictionary<string, int>();

        public Seat(Game game, CPlayer player) {
            game_ = game;
            player_ = player;
            position_ = player.position_;
            human_ = player.isEvilHuman();
            logName_ = "seat" + position_ + ".log";
            seen_ = new bool[game.width_, game.height_];
            map_ = new CMap(game.terrain_, seen_);
        }

        public void say(string text) {
            game_.out_.WriteLine("  " + player_.name_ + ": " + text);
        }

        public void beginTurn(int holdAtPoll) {
            polls_ = 0;
            holdAtPoll_ = holdAtPoll;
            orders_.Clear();
            if (holdAtPoll > 0) say("the game asks for a hold at event poll " + holdAtPoll);
        }

        public void endTurn() {
            string line = "orders:";
            foreach (KeyValuePair<string, int> kv in orders_) line += " " + kv.Key + " x" + kv.Value + ",";
            say(line + " progress " + progress_);
        }

        public void showMessages() {
            for (int i = 0; i < messages_.Count; i++) say("reads \"" + messages_[i] + "\"");
            messages_.Clear();
            events_.Clear();
        }

        // ---- AIEventInterfaceI ----

        public List<CGameEvent> takeEvents(int position) {
            List<CGameEvent> list = new List<CGameEvent>(events_);
            events_.Clear();
            return list;
        }

        public bool holdRequested(int position) {
            polls_++;
            return holdAtPoll_ > 0 && polls_ >= holdAtPoll_;
        }

        public void ackHold(int position) {
            say("hold acknowledged at progress " + progress_);
            holdAtPoll_ = 0;
            held_ = true;
        }

        public void setProgress(int position, uint progress) {
            progress_ = progress;
        }

        // ---- AICommandInterfaceI ----

        public string executeOrder(int position, uint gid, COrder order) {
            string result = game_.executeOrder(this, gid, order);
            string key = order.ordType_ + " " + result;
            orders_[key] = orders_.ContainsKey(key) ? orders_[key] + 1 : 1;
            return result;
        }

        public void setProduction(int position, uint cityGid, string utype) {
            game_.setProduction(this, cityGid, utype);
        }

        public void disbandUnit(int position, uint gid) {
            game_.disbandUnit(this, gid);
        }

        public void sendMessage(int fromPosition, int toPosition, string text) {
            game_.sendMessage(fromPosition, toPosition, text);
        }

        public void ejectFlyover(int position, uint gid) {
            game_.ejectFlyover(this, gid);
        }

        // ---- AIQueryI ----

        public string unitSetKey() {
            return game_.unitSet_;
        }

        public List<string> getAllTypes() {
            List<string> list = new List<string>();
            for (int i = 0; i < game_.types_.Count; i++) list.Add(game_.types_[i].type_);
            return list;
        }

        public UnitQueryI unitQuery(string utype) {
            return game_.typeOf(utype);
        }

        public int prodTime(uint cityGid, string utype, bool initial) {
            return game_.prodTime(cityGid, utype, initial);
        }

        public int attackProbability(string attType, int attOwner, int attReadiness, int attDmg,
            string defType, int defOwner, int defReadiness, string terrain) {
            return game_.attackProbability(attType, attOwner, attReadiness, attDmg, defType, defOwner, defReadiness, terrain);
        }

        public CMap getMap(int position) {
            return map_;
        }

        public CGameRules getGameRules() {
            return game_.rules_;
        }

        public List<CPlayer> getPlayers() {
            return game_.players_;
        }

        public void fillLists(int position, List<CUnit> units, List<CProducerUnit> cities,
            List<CProducerUnit> knownCities, List<CUnit> spots) {
            game_.fillLists(this, units, cities, knownCities, spots);
        }

        /// <summary>
        /// The game's drain weight, 0 for a seat immune to drain.
        /// </summary>
        public int drainWeight(int position) {
            return immune_ ? 0 : game_.drain_;
        }

        public int mvCost(int position, CLoc loc, int level, uint gid) {
            return game_.mvCost(position_, loc, gid);
        }

        public int randomSeed(int position) {
            return game_.seed_ * 31 + position_;
        }

        // ---- AICheatI ----

        public void immuneToDrain(int position) {
            immune_ = true;
            say("asks for drain immunity; its drain weight now reads 0");
        }

        public CProducerUnit getCityByLocation(int position, CLoc loc) {
            return game_.cityAt(loc.x, loc.y);
        }

        public int getCityCount(int position, int player) {
            return game_.countCities(player);
        }

        public CTerrain getTerrainType(int position, CLoc loc) {
            return new CTerrain(game_.terrain_[loc.x, loc.y].ToString());
        }

        public List<CUnit> getUnitsInRange(int position, string code, CLoc loc, int range) {
            return game_.unitsInRange(loc, range);
        }

        public bool is_path(int position, CLoc from, CLoc to, string lsaCode) {
            return game_.isPath(from, to, lsaCode);
        }

        public int getLandMassId(int position, CLoc loc) {
            return game_.landMassId(loc);
        }

        public int getCityLandMassCount(int position, int landMassId) {
            return game_.cityLandMassCount(landMassId);
        }

        public CUnit getAnyUnit(int position, uint gid) {
            return game_.objectById(gid);
        }
    }
}
