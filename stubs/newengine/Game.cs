// Stand-in for the game itself: a plain world of squares, cities and units that plays the seats'
// turns in order and does what the AI players ask through the SDK's interfaces (see Seat). It is no
// game to play, only enough world for the AI's code to run; README.md gives its rules. What happens
// is told on the TextWriter given to it.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.player;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine {
    public class Game {
        public string unitSet_ = "EBUNITS";
        public readonly List<UnitType> types_ = new List<UnitType>();
        public readonly CGameRules rules_ = new CGameRules();
        public int drain_ = 0;
        public int seed_ = 1;
        public int width_;
        public int height_;
        public char[,] terrain_;
        public readonly List<Seat> seats_ = new List<Seat>();
        public readonly List<CPlayer> players_ = new List<CPlayer>();
        public readonly List<CProducerUnit> cities_ = new List<CProducerUnit>();
        public readonly List<CUnit> units_ = new List<CUnit>();
        public int turn_ = 0;
        public readonly TextWriter out_;
        private uint nextGid_ = 1;
        private CMTRandom random_;
        // The whole map, every square seen, for the game's own use.
        private CMap map_;
        private int[,] landId_;
        private int[,] seaId_;
        private int holdTurn_ = 0;
        private int holdPoll_ = 0;

        public Game(TextWriter output) {
            out_ = output;
        }

        /// <summary>
        /// Reads a scenario: lines of "set", "table", "exploration", "drain", "seed", "seat",
        /// "map" with its "row" lines, "city" and "unit" (see stubs/newengine/scenario.txt). A
        /// seed of 0 or more replaces the scenario's.
        /// </summary>
        public static Game load(string file, TextWriter output, int seed = -1) {
            Game g = new Game(output);
            string dir = Path.GetDirectoryName(Path.GetFullPath(file));
            string[] lines = File.ReadAllLines(file);
            int row = 0;
            List<string> seats = new List<string>();
            for (int n = 0; n < lines.Length; n++) {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] c = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                try {
                    if (c[0] == "set") g.unitSet_ = c[1];
                    else if (c[0] == "table") g.loadTable(Path.Combine(dir, c[1]));
                    else if (c[0] == "exploration") g.rules_.useExploration_ = c[1] == "on";
                    else if (c[0] == "drain") g.drain_ = EncodeUtil.parseInt(c[1]);
                    else if (c[0] == "seed") g.seed_ = EncodeUtil.parseInt(c[1]);
                    else if (c[0] == "seat") seats.Add(c[1] + " " + c[2]);
                    else if (c[0] == "map") {
                        g.width_ = EncodeUtil.parseInt(c[1]);
                        g.height_ = EncodeUtil.parseInt(c[2]);
                        g.terrain_ = new char[g.width_, g.height_];
                        g.map_ = new CMap(g.terrain_, null);
                    } else if (c[0] == "row") {
                        if (c[1].Length != g.width_) throw new InvalidDataException("row is not " + g.width_ + " wide");
                        for (int x = 0; x < g.width_; x++) g.terrain_[x, row] = c[1][x];
                        row++;
                    } else if (c[0] == "city") {
                        CProducerUnit city = new CProducerUnit(g.nextGid_++, EncodeUtil.parseInt(c[1]), c[7], g.typeOf("CI"),
                            EncodeUtil.parseInt(c[2]), EncodeUtil.parseInt(c[3]));
                        city.efficiency_ = EncodeUtil.parseInt(c[5]);
                        city.specialty_ = c[6];
                        g.cities_.Add(city);
                        g.terrain_[city.x_, city.y_] = 'C';
                        g.startProduction(city, c[4]);
                    } else if (c[0] == "unit") {
                        g.addUnit(EncodeUtil.parseInt(c[1]), c[2], EncodeUtil.parseInt(c[3]), EncodeUtil.parseInt(c[4]));
                    } else throw new InvalidDataException("unknown entry " + c[0]);
                } catch (Exception ex) {
                    throw new InvalidDataException(file + " line " + (n + 1) + ": " + ex.Message);
                }
            }
            if (g.terrain_ == null || row != g.height_) throw new InvalidDataException(file + ": the map needs " + g.height_ + " rows");
            for (int i = 0; i < seats.Count; i++) g.addSeat(seats[i].StartsWith("HUMAN "), seats[i].Substring(seats[i].IndexOf(' ') + 1));
            if (seed >= 0) g.seed_ = seed;
            g.random_ = new CMTRandom(g.seed_);
            g.findMasses();
            for (int i = 0; i < g.seats_.Count; i++) g.markSeen(g.seats_[i]);
            return g;
        }

        private void loadTable(string file) {
            string[] lines = File.ReadAllLines(file);
            for (int n = 0; n < lines.Length; n++) {
                string line = lines[n].Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                types_.Add(new UnitType(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries), types_));
            }
        }

        private void addSeat(bool human, string name) {
            int pos = seats_.Count;
            CPlayer player = new CPlayer(pos, name, human);
            players_.Add(player);
            seats_.Add(new Seat(this, player));
        }

        public UnitType typeOf(string utype) {
            for (int i = 0; i < types_.Count; i++) {
                if (types_[i].type_ == utype) return types_[i];
            }
            return null;
        }

        /// <summary>
        /// A new unit of owner on a square; in an own city or aboard an own carrier there it goes in.
        /// </summary>
        public CUnit addUnit(int owner, string utype, int x, int y) {
            UnitType t = typeOf(utype);
            if (t == null) throw new InvalidDataException("no unit type " + utype);
            CUnit u = new CUnit(nextGid_++, owner, utype, t, x, y);
            units_.Add(u);
            CUnit host = cityAt(x, y);
            if (host == null) host = carrierAt(x, y, u);
            if (host != null && host.owner_ == owner) {
                host.cunits_.Add(u.gid_);
                u.host_ = host.gid_;
            }
            return u;
        }

        // ---- the turn ----

        /// <summary>
        /// Makes the game ask every AI seat for a hold at its poll-th event poll during turn.
        /// </summary>
        public void holdAt(int turn, int poll) {
            holdTurn_ = turn;
            holdPoll_ = poll;
        }

        public void attach(int position, AIPlayer player) {
            seats_[position].ai_ = (AIPlayerData)player;
        }

        public void playTurn() {
            turn_++;
            out_.WriteLine("== turn " + turn_);
            for (int s = 0; s < seats_.Count; s++) {
                Seat seat = seats_[s];
                if (!seat.player_.living_) continue;
                startSeatTurn(seat);
                if (seat.human_) {
                    seat.showMessages();
                    continue;
                }
                if (seat.ai_ == null) continue;
                seat.beginTurn(turn_ == holdTurn_ ? holdPoll_ : 0);
                seat.ai_.playTurn(turn_);
                if (seat.held_) {
                    seat.say("the game resumes the held turn");
                    seat.held_ = false;
                    seat.ai_.playTurn(turn_);
                }
                seat.endTurn();
            }
            for (int s = 0; s < seats_.Count; s++) {
                CPlayer p = seats_[s].player_;
                if (p.living_ && countCities(s) == 0 && countUnits(s) == 0) {
                    p.living_ = false;
                    out_.WriteLine("  " + p.name_ + " is out of the game");
                }
            }
        }

        /// <summary>
        /// Moves back, fuel, repair, production; then GSE on the first turn and STE with the
        /// reports of the cities that built a unit.
        /// </summary>
        private void startSeatTurn(Seat seat) {
            int pos = seat.position_;
            if (turn_ == 1) seat.events_.Add(new CGameEvent("GSE", 0));
            List<CUnit> own = new List<CUnit>();
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].owner_ == pos) own.Add(units_[i]);
            }
            for (int i = 0; i < own.Count; i++) {
                CUnit u = own[i];
                if (!units_.Contains(u)) continue;
                UnitType t = (UnitType)u.entry_;
                u.rmvs_ = t.moves_;
                CUnit host = objectById(u.host_);
                if (t.range_ > 0) {
                    if (host != null) u.rmvr_ = t.range_;
                    else if (u.rmvr_ <= 0) {
                        seat.say(u + " runs out of fuel and crashes at " + u.getLoc());
                        destroy(u);
                        continue;
                    } else u.rmvr_--;
                }
                if (host != null && host.entry_.isCity() && host.owner_ == pos && u.dmg_ > 0) {
                    u.dmg_--;
                    seat.say(u + " is repaired in " + host + ", damage now " + u.dmg_);
                }
                if (u.ord_.ordType_ == "FR" && u.dmg_ == 0) u.ord_ = new COrder("NO");
            }
            List<CProductionReportData> reports = new List<CProductionReportData>();
            for (int i = 0; i < cities_.Count; i++) {
                CProducerUnit city = cities_[i];
                if (city.owner_ != pos || city.producing_ == "CNUT") continue;
                city.turnsToCompletion_--;
                if (city.turnsToCompletion_ > 0) continue;
                CUnit u = addUnit(pos, city.producing_, city.x_, city.y_);
                seat.say(city + " builds " + u);
                reports.Add(new CProductionReportData("PC", city.gid_));
                city.turnsToCompletion_ = prodTime(city.gid_, city.producing_, false);
            }
            markSeen(seat);
            seat.events_.Add(new CStartTurn(reports));
        }

        // ---- what the seats ask ----

        public int prodTime(uint cityGid, string utype, bool initial) {
            CProducerUnit city = cityById(cityGid);
            if (city == null) return -1;
            if (utype == "CNUT") return 1;
            UnitType t = typeOf(utype);
            if (t == null || t.cost_ <= 0 || t.isCity() || city.efficiency_ <= 0) return -1;
            if (t.domain_ == "S" && !map_.next2Sea(city.getLoc())) return -1;
            int turns = (t.cost_ * 100 + city.efficiency_ - 1) / city.efficiency_;
            return initial ? turns + 1 : turns;
        }

        /// <summary>
        /// The attacker's chance in percent of winning a round: 50, moved 10 by each point of damage
        /// either side deals more, less 5 for each hit the attacker has lost, less 10 on a city,
        /// forest or mountain square, scaled by the two readinesses and kept within 10..90.
        /// </summary>
        public int attackProbability(string attType, int attOwner, int attReadiness, int attDmg,
            string defType, int defOwner, int defReadiness, string terrain) {
            UnitType a = typeOf(attType);
            UnitType d = typeOf(defType);
            int p = 50 + 10 * (a.damage_ - d.damage_) - 5 * attDmg;
            if (terrain == "C" || terrain == "F" || terrain == "V") p -= 10;
            p = p * attReadiness / Math.Max(1, defReadiness);
            return Math.Max(10, Math.Min(90, p));
        }

        public void fillLists(Seat seat, List<CUnit> units, List<CProducerUnit> cities,
            List<CProducerUnit> knownCities, List<CUnit> spots) {
            int pos = seat.position_;
            markSeen(seat);
            bool[,] visible = new bool[width_, height_];
            reveal(pos, visible);
            units.Clear();
            cities.Clear();
            knownCities.Clear();
            spots.Clear();
            for (int i = 0; i < units_.Count; i++) {
                CUnit u = units_[i];
                if (u.owner_ == pos) units.Add(u);
                else if (u.host_ == 0 && visible[u.x_, u.y_]) spots.Add(u);
            }
            for (int i = 0; i < cities_.Count; i++) {
                CProducerUnit c = cities_[i];
                if (c.owner_ == pos) cities.Add(c);
                if (!seat.seen_[c.x_, c.y_]) continue;
                knownCities.Add(c);
                if (c.owner_ != pos) spots.Add(c);
            }
        }

        public int mvCost(int pos, CLoc loc, uint gid) {
            CUnit u = ownUnit(pos, gid);
            if (u == null || !map_.onMap(loc.x, loc.y)) return -1;
            return passable(u, loc.x, loc.y, true) ? 1 : int.MaxValue;
        }

        public string executeOrder(Seat seat, uint gid, COrder order) {
            CUnit u = ownUnit(seat.position_, gid);
            if (u == null) return "UD";
            switch (order.ordType_) {
                case "MI2":
                    return moveTo(u, order.loc_.x, order.loc_.y, order.useEmbark_);
                case "MD":
                    if (order.dir_ == 8) return moveTo(u, u.x_, u.y_, false);
                    int x = u.x_ + CMap.DX[order.dir_];
                    int y = u.y_ + CMap.DY[order.dir_];
                    if (!map_.onMap(x, y) || !passable(u, x, y, true)) return "NP";
                    return moveTo(u, x, y, false);
                case "EX":
                    return explore(u);
                case "LA":
                    return loadArmies(seat, u);
                case "FR":
                    u.ord_ = new COrder(u.dmg_ > 0 ? "FR" : "NO");
                    return "ED";
                case "HM":
                    u.ord_ = new COrder("HM");
                    return "ED";
                case "MO":
                    return morph(seat, u, order.arg_);
                default:
                    return "FA";
            }
        }

        public void setProduction(Seat seat, uint cityGid, string utype) {
            CProducerUnit city = cityById(cityGid);
            if (city == null || city.owner_ != seat.position_) return;
            if (utype != "CNUT" && prodTime(cityGid, utype, true) < 0) {
                seat.say(city + " cannot build " + utype);
                return;
            }
            startProduction(city, utype);
            seat.say("production: " + city + " -> " + utype + (utype == "CNUT" ? "" : " in " + city.turnsToCompletion_ + " turns"));
        }

        private void startProduction(CProducerUnit city, string utype) {
            city.producing_ = utype;
            city.turnsToCompletion_ = utype == "CNUT" ? 0 : prodTime(city.gid_, utype, true);
        }

        public void disbandUnit(Seat seat, uint gid) {
            CUnit u = ownUnit(seat.position_, gid);
            if (u == null) return;
            seat.say(u + " is disbanded at " + u.getLoc());
            destroy(u);
        }

        /// <summary>
        /// Puts the unit in the nearest own city.
        /// </summary>
        public void ejectFlyover(Seat seat, uint gid) {
            CUnit u = ownUnit(seat.position_, gid);
            CProducerUnit best = null;
            for (int i = 0; u != null && i < cities_.Count; i++) {
                CProducerUnit c = cities_[i];
                if (c.owner_ == u.owner_ && (best == null || range(u, c) < range(u, best))) best = c;
            }
            if (best == null) return;
            seat.say(u + " is put into " + best);
            place(u, best.x_, best.y_, best);
        }

        public void sendMessage(int from, int to, string text) {
            seats_[to].messages_.Add(seats_[from].player_.name_ + ": " + text);
            seats_[from].say("message to " + seats_[to].player_.name_ + ": " + text);
        }

        public CProducerUnit cityAt(int x, int y) {
            for (int i = 0; i < cities_.Count; i++) {
                if (cities_[i].x_ == x && cities_[i].y_ == y) return cities_[i];
            }
            return null;
        }

        public int countCities(int owner) {
            int n = 0;
            for (int i = 0; i < cities_.Count; i++) {
                if (cities_[i].owner_ == owner) n++;
            }
            return n;
        }

        public List<CUnit> unitsInRange(CLoc loc, int r) {
            List<CUnit> list = new List<CUnit>();
            for (int i = 0; i < units_.Count; i++) {
                if (range(units_[i].x_, units_[i].y_, loc.x, loc.y) <= r) list.Add(units_[i]);
            }
            return list;
        }

        /// <summary>
        /// Whether a unit of domain lsa could go from one square to the other: air always, land
        /// within one land mass, sea within one body of water; a square outside the domain counts
        /// through its neighbours (a coastal city for ships, a transport's square for its cargo).
        /// </summary>
        public bool isPath(CLoc from, CLoc to, string lsa) {
            if (lsa == "A") return true;
            int[,] ids = lsa == "L" ? landId_ : seaId_;
            List<int> a = masses(ids, from.x, from.y);
            List<int> b = masses(ids, to.x, to.y);
            for (int i = 0; i < a.Count; i++) {
                if (b.Contains(a[i])) return true;
            }
            return false;
        }

        public int landMassId(CLoc loc) {
            return landId_[loc.x, loc.y];
        }

        public int cityLandMassCount(int id) {
            int n = 0;
            for (int i = 0; i < cities_.Count; i++) {
                if (landId_[cities_[i].x_, cities_[i].y_] == id) n++;
            }
            return n;
        }

        public CUnit objectById(uint gid) {
            if (gid == 0) return null;
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].gid_ == gid) return units_[i];
            }
            return cityById(gid);
        }

        // ---- saving ----

        /// <summary>
        /// Writes every AI seat's player, one PLAYER element each, into file.
        /// </summary>
        public void save(string file) {
            CXmlOutputBuffer output = new CXmlOutputBuffer();
            output.openObject("SAVE");
            output.addAttr("TURN", turn_.ToString());
            for (int s = 0; s < seats_.Count; s++) {
                if (seats_[s].ai_ == null) continue;
                output.openObject("PLAYER");
                seats_[s].ai_.encodeInternal(output);
                output.objectEnd();
            }
            output.objectEnd();
            output.save(file);
            out_.WriteLine("saved the players to " + file);
        }

        /// <summary>
        /// Replaces the AI seats' players with those read back from file by factory.
        /// </summary>
        public void reload(string file, AIPlayerFactory factory, string logDir, int logLevel) {
            CXmlInputBuffer bin = new CXmlInputBuffer(file);
            bin.nextTag("SAVE");
            bin.firstChild();
            while (!bin.reachedEndTag("SAVE")) {
                bin.nextTag("PLAYER");
                Seat seat = seats_[EncodeUtil.parseInt(bin.getAttributes()["POS"])];
                seat.ai_ = (AIPlayerData)factory.reloadAIPlayer(seat.position_, bin, logDir, seat.logName_,
                    seat, seat, seat, seat, logLevel);
                bin.endTag("PLAYER");
            }
            bin.endTag("SAVE");
            for (int s = 0; s < seats_.Count; s++) {
                if (seats_[s].ai_ == null) continue;
                seats_[s].ai_.aiRestored(new CStateEvent(turn_));
                seats_[s].say("reloaded through reloadAIPlayer and aiRestored, leader " + seats_[s].ai_.pname_);
            }
        }

        // ---- moving and fighting ----

        /// <summary>
        /// Along the shortest path to (tx, ty); to a square the unit may not enter, as far as the
        /// nearest square next to it ("EN" on arrival). Ordered to its own square, the unit stays
        /// put for the rest of the turn.
        /// </summary>
        private string moveTo(CUnit u, int tx, int ty, bool embark) {
            if (u.x_ == tx && u.y_ == ty) {
                u.rmvs_ = 0;
                return "ED";
            }
            List<int> path = findPath(u, tx, ty, TO_SQUARE);
            if (path != null) return follow(u, path, embark);
            if (range(u.x_, u.y_, tx, ty) <= 1) return "NP";
            path = findPath(u, tx, ty, NEXT_TO_SQUARE);
            if (path == null) return "NP";
            string r = follow(u, path, false);
            return r == "ED" ? "EN" : r;
        }

        private string follow(CUnit u, List<int> path, bool embark) {
            for (int i = 0; i < path.Count; i++) {
                if (u.rmvs_ <= 0) return "ROP";
                string r = step(u, path[i] % width_, path[i] / width_, embark && i == path.Count - 1);
                if (r != null) return r;
            }
            return "ED";
        }

        /// <summary>
        /// Steps towards the nearest square next to one the owner has not seen. A unit with fuel
        /// goes only as far as lets it reach its nearest city or carrier after, else it heads there.
        /// </summary>
        private string explore(CUnit u) {
            List<int> path = findPath(u, -1, -1, TO_UNSEEN);
            UnitType t = (UnitType)u.entry_;
            if (t.range_ > 0 && u.host_ == 0) {
                CUnit home = nearestHome(u);
                int end = path == null ? -1 : path[path.Count - 1];
                if (home != null && (end < 0 || path.Count + range(end % width_, end / width_, home.x_, home.y_) > u.rmvr_ * t.moves_ + u.rmvs_))
                    return moveTo(u, home.x_, home.y_, true);
            }
            if (path == null) return "NP";
            return follow(u, path, false);
        }

        private CUnit nearestHome(CUnit u) {
            CUnit best = null;
            for (int i = 0; i < cities_.Count; i++) {
                if (cities_[i].owner_ == u.owner_ && (best == null || range(u, cities_[i]) < range(u, best))) best = cities_[i];
            }
            for (int i = 0; i < units_.Count; i++) {
                CUnit c = units_[i];
                if (c.owner_ == u.owner_ && c.host_ == 0 && c.entry_.canTransport(u.utype_) && (best == null || range(u, c) < range(u, best))) best = c;
            }
            return best;
        }

        /// <summary>
        /// One square: a fight with a foreign unit there, a capture or bombing of a foreign city,
        /// or the move itself. Null when the unit may go on.
        /// </summary>
        private string step(CUnit u, int x, int y, bool embark) {
            UnitType t = (UnitType)u.entry_;
            CProducerUnit city = cityAt(x, y);
            CUnit def = defenderAt(x, y, u.owner_);
            if (def != null) {
                u.rmvs_--;
                return fight(u, def, x, y) ? "CBT" : "UD";
            }
            CUnit host = null;
            if (city != null && city.owner_ != u.owner_) {
                u.rmvs_--;
                if (t.captures_) {
                    seats_[u.owner_].say(u + " captures " + city + (city.owner_ < 0 ? "" : " from " + players_[city.owner_].name_));
                    city.owner_ = u.owner_;
                    startProduction(city, "CNUT");
                    place(u, x, y, city);
                    return "CBT";
                }
                if (t.cityCombat_ != "B") return "PRE";
                city.turnsToCompletion_ += t.bombEff_;
                seats_[u.owner_].say(u + " bombs " + city + ", its production is set back " + t.bombEff_ + " turns");
                return "CBT";
            }
            string letter = terrain_[x, y].ToString();
            if (city != null) host = city;
            else if (embark || !t.canMove(letter)) host = carrierAt(x, y, u);
            if (host == null && !t.canMove(letter)) return "NP";
            place(u, x, y, host);
            u.rmvs_--;
            if (t.canMove(letter) || host != city) return null;
            // Only its morph type may be here, as a submerged sub in port: it changes in place.
            seats_[u.owner_].say(u + " changes into " + t.morph_ + " to enter " + (city == null ? letter : city.name_));
            u.utype_ = t.morph_;
            u.entry_ = typeOf(t.morph_);
            u.name_ = u.utype_ + "#" + u.gid_;
            u.dmg_ = Math.Min(u.dmg_, u.entry_.maxHits() - 1);
            return "MOR";
        }

        /// <summary>
        /// Whether the unit's type, or else its morph type, may stand on terrain.
        /// </summary>
        private bool canEnter(UnitType t, string terrain) {
            return t.canMove(terrain) || (t.morph_ != null && typeOf(t.morph_).canMove(terrain));
        }

        /// <summary>
        /// Rounds until one side is destroyed; true when the attacker survives.
        /// </summary>
        private bool fight(CUnit att, CUnit def, int x, int y) {
            UnitType a = (UnitType)att.entry_;
            UnitType d = (UnitType)def.entry_;
            int p = attackProbability(att.utype_, att.owner_, att.readiness_, att.dmg_, def.utype_, def.owner_,
                def.readiness_, terrain_[x, y].ToString());
            while (att.dmg_ < a.hits_ && def.dmg_ < d.hits_) {
                if (random_.nextInt(100) < p) def.dmg_ += a.damage_;
                else att.dmg_ += d.damage_;
            }
            CUnit loser = att.dmg_ >= a.hits_ ? att : def;
            CUnit winner = loser == att ? def : att;
            string msg = "fight: " + att + " attacks " + owner(def) + " " + def + " at (" + x + "," + y + "): " +
                loser + " is destroyed, " + winner + " has damage " + winner.dmg_;
            seats_[att.owner_].say(msg);
            destroy(loser);
            return loser != att;
        }

        private void destroy(CUnit u) {
            List<uint> cargo = new List<uint>(u.cunits_);
            for (int i = 0; i < cargo.Count; i++) {
                CUnit c = objectById(cargo[i]);
                if (c != null) destroy(c);
            }
            CUnit host = objectById(u.host_);
            if (host != null) host.cunits_.Remove(u.gid_);
            units_.Remove(u);
            out_.WriteLine("  death: " + owner(u) + " " + u + " at " + u.getLoc());
            for (int s = 0; s < seats_.Count; s++) seats_[s].events_.Add(new CGameEvent("DOE", u.gid_));
        }

        private void place(CUnit u, int x, int y, CUnit host) {
            CUnit old = objectById(u.host_);
            if (old != null) old.cunits_.Remove(u.gid_);
            u.host_ = 0;
            setPos(u, x, y);
            if (host != null) {
                host.cunits_.Add(u.gid_);
                u.host_ = host.gid_;
            }
            if (u.owner_ >= 0) markAround(seats_[u.owner_].seen_, x, y);
        }

        private void setPos(CUnit u, int x, int y) {
            u.x_ = x;
            u.y_ = y;
            for (int i = 0; i < u.cunits_.Count; i++) {
                CUnit c = objectById(u.cunits_[i]);
                if (c != null) setPos(c, x, y);
            }
        }

        private string loadArmies(Seat seat, CUnit tr) {
            CProducerUnit city = cityById(tr.host_);
            if (city == null || city.owner_ != tr.owner_) return "FA";
            int n = 0;
            List<uint> inCity = new List<uint>(city.cunits_);
            for (int i = 0; i < inCity.Count; i++) {
                CUnit c = objectById(inCity[i]);
                if (c == null || c == tr || c.entry_.lsaCode() != "L" || !tr.entry_.canTransport(c.utype_)) continue;
                if (load(tr) + c.entry_.portage() > tr.realCapacity()) break;
                city.cunits_.Remove(c.gid_);
                tr.cunits_.Add(c.gid_);
                c.host_ = tr.gid_;
                n++;
            }
            seat.say(tr + " loads " + n + " land units in " + city + ", now carrying " + tr.cunits_.Count);
            return "ED";
        }

        private string morph(Seat seat, CUnit u, string utype) {
            UnitType t = typeOf(utype);
            if (t == null) return "FA";
            CUnit host = objectById(u.host_);
            int x = u.x_;
            int y = u.y_;
            int dmg = Math.Min(u.dmg_, t.hits_ - 1);
            seat.say(u + " changes into " + utype + " at " + u.getLoc());
            destroy(u);
            CUnit m = new CUnit(nextGid_++, seat.position_, utype, t, x, y);
            m.dmg_ = dmg;
            m.rmvs_ = 0;
            units_.Add(m);
            if (host != null) {
                host.cunits_.Add(m.gid_);
                m.host_ = host.gid_;
            }
            return "UM";
        }

        private const int TO_SQUARE = 0;
        private const int TO_UNSEEN = 1;
        private const int NEXT_TO_SQUARE = 2;

        /// <summary>
        /// Shortest path of squares (x + y * width) the unit can take to (tx, ty), to the nearest
        /// square next to one the owner has not seen, or to the nearest square next to (tx, ty).
        /// Null when there is none.
        /// </summary>
        private List<int> findPath(CUnit u, int tx, int ty, int goal) {
            int start = u.x_ + u.y_ * width_;
            int[] prev = new int[width_ * height_];
            for (int i = 0; i < prev.Length; i++) prev[i] = -1;
            prev[start] = start;
            Queue<int> queue = new Queue<int>();
            queue.Enqueue(start);
            while (queue.Count > 0) {
                int cur = queue.Dequeue();
                int cx = cur % width_;
                int cy = cur / width_;
                if (cur != start && goal == TO_UNSEEN && nextToUnseen(seats_[u.owner_].seen_, cx, cy)) return pathTo(prev, start, cur);
                if (cur != start && goal == NEXT_TO_SQUARE && range(cx, cy, tx, ty) <= 1) return pathTo(prev, start, cur);
                for (int dir = 0; dir < 8; dir++) {
                    int nx = cx + CMap.DX[dir];
                    int ny = cy + CMap.DY[dir];
                    if (!map_.onMap(nx, ny)) continue;
                    int n = nx + ny * width_;
                    if (prev[n] >= 0) continue;
                    bool dest = goal == TO_SQUARE && nx == tx && ny == ty;
                    if (!passable(u, nx, ny, dest)) continue;
                    if (goal != TO_SQUARE && defenderAt(nx, ny, u.owner_) != null) continue;
                    prev[n] = cur;
                    if (dest) return pathTo(prev, start, n);
                    queue.Enqueue(n);
                }
            }
            return null;
        }

        private List<int> pathTo(int[] prev, int start, int end) {
            List<int> path = new List<int>();
            for (int n = end; n != start; n = prev[n]) path.Insert(0, n);
            return path;
        }

        private bool nextToUnseen(bool[,] seen, int x, int y) {
            for (int dir = 0; dir < 8; dir++) {
                int nx = x + CMap.DX[dir];
                int ny = y + CMap.DY[dir];
                if (map_.onMap(nx, ny) && !seen[nx, ny]) return true;
            }
            return false;
        }

        /// <summary>
        /// Whether u may enter the square: its own terrain or an own city it (or its morph type) can
        /// enter; as the last square also a foreign city it captures or bombs, a foreign unit it
        /// bombards from the sea, or an own carrier with room.
        /// </summary>
        private bool passable(CUnit u, int x, int y, bool dest) {
            UnitType t = (UnitType)u.entry_;
            CProducerUnit city = cityAt(x, y);
            if (city != null) {
                if (city.owner_ == u.owner_) return canEnter(t, "C");
                return dest && (t.captures_ || t.cityCombat_ == "B");
            }
            bool enemy = defenderAt(x, y, u.owner_) != null;
            if (dest && enemy && t.seaBombard_) return true;
            if (t.canMove(terrain_[x, y].ToString())) return true;
            return dest && !enemy && carrierAt(x, y, u) != null;
        }

        /// <summary>
        /// The strongest foreign unit defending the square: in a city those inside it, elsewhere
        /// those not carried.
        /// </summary>
        private CUnit defenderAt(int x, int y, int owner) {
            CProducerUnit city = cityAt(x, y);
            CUnit best = null;
            for (int i = 0; i < units_.Count; i++) {
                CUnit u = units_[i];
                if (u.x_ != x || u.y_ != y || u.owner_ == owner) continue;
                if (city != null ? u.host_ != city.gid_ : u.host_ != 0) continue;
                if (best == null || strength(u) > strength(best)) best = u;
            }
            return best;
        }

        private static int strength(CUnit u) {
            return (u.entry_.maxHits() - u.dmg_) * u.entry_.damage();
        }

        private CUnit carrierAt(int x, int y, CUnit u) {
            for (int i = 0; i < units_.Count; i++) {
                CUnit c = units_[i];
                if (c == u || c.x_ != x || c.y_ != y || c.owner_ != u.owner_ || c.host_ != 0) continue;
                if (c.entry_.canTransport(u.utype_) && load(c) + u.entry_.portage() <= c.realCapacity()) return c;
            }
            return null;
        }

        private int load(CUnit carrier) {
            int n = 0;
            for (int i = 0; i < carrier.cunits_.Count; i++) {
                CUnit c = objectById(carrier.cunits_[i]);
                if (c != null) n += c.entry_.portage();
            }
            return n;
        }

        // ---- the map ----

        private static bool water(char t) {
            return t == 'S' || t == 'A';
        }

        public void markSeen(Seat seat) {
            reveal(seat.position_, seat.seen_);
        }

        private void reveal(int pos, bool[,] seen) {
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].owner_ == pos) markAround(seen, units_[i].x_, units_[i].y_);
            }
            for (int i = 0; i < cities_.Count; i++) {
                if (cities_[i].owner_ == pos) markAround(seen, cities_[i].x_, cities_[i].y_);
            }
        }

        private void markAround(bool[,] seen, int x, int y) {
            for (int dir = 0; dir < 9; dir++) {
                int nx = x + CMap.DX[dir];
                int ny = y + CMap.DY[dir];
                if (map_.onMap(nx, ny)) seen[nx, ny] = true;
            }
        }

        /// <summary>
        /// Numbers the land masses and the bodies of water.
        /// </summary>
        private void findMasses() {
            landId_ = new int[width_, height_];
            seaId_ = new int[width_, height_];
            for (int y = 0; y < height_; y++) {
                for (int x = 0; x < width_; x++) {
                    landId_[x, y] = -1;
                    seaId_[x, y] = -1;
                }
            }
            int next = 0;
            for (int y = 0; y < height_; y++) {
                for (int x = 0; x < width_; x++) {
                    if (water(terrain_[x, y]) && seaId_[x, y] < 0) fill(seaId_, x, y, next++, true);
                    else if (!water(terrain_[x, y]) && landId_[x, y] < 0) fill(landId_, x, y, next++, false);
                }
            }
        }

        private void fill(int[,] ids, int x0, int y0, int id, bool sea) {
            Queue<int> queue = new Queue<int>();
            ids[x0, y0] = id;
            queue.Enqueue(x0 + y0 * width_);
            while (queue.Count > 0) {
                int cur = queue.Dequeue();
                for (int dir = 0; dir < 8; dir++) {
                    int nx = cur % width_ + CMap.DX[dir];
                    int ny = cur / width_ + CMap.DY[dir];
                    if (!map_.onMap(nx, ny) || ids[nx, ny] >= 0 || water(terrain_[nx, ny]) != sea) continue;
                    ids[nx, ny] = id;
                    queue.Enqueue(nx + ny * width_);
                }
            }
        }

        private List<int> masses(int[,] ids, int x, int y) {
            List<int> list = new List<int>();
            if (ids[x, y] >= 0) list.Add(ids[x, y]);
            else {
                for (int dir = 0; dir < 8; dir++) {
                    int nx = x + CMap.DX[dir];
                    int ny = y + CMap.DY[dir];
                    if (map_.onMap(nx, ny) && ids[nx, ny] >= 0) list.Add(ids[nx, ny]);
                }
            }
            return list;
        }

        // ---- lookups ----

        private CProducerUnit cityById(uint gid) {
            for (int i = 0; i < cities_.Count; i++) {
                if (cities_[i].gid_ == gid) return cities_[i];
            }
            return null;
        }

        private CUnit ownUnit(int pos, uint gid) {
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].gid_ == gid && units_[i].owner_ == pos) return units_[i];
            }
            return null;
        }

        private int countUnits(int owner) {
            int n = 0;
            for (int i = 0; i < units_.Count; i++) {
                if (units_[i].owner_ == owner) n++;
            }
            return n;
        }

        private static int range(CUnit a, CUnit b) {
            return range(a.x_, a.y_, b.x_, b.y_);
        }

        private static int range(int x1, int y1, int x2, int y2) {
            return Math.Max(Math.Abs(x1 - x2), Math.Abs(y1 - y2));
        }

        private string owner(CUnit u) {
            return u.owner_ < 0 ? "neutral" : players_[u.owner_].name_;
        }
    }
}
