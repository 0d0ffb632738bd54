/*
 * Chooses what each of the AI player's cities builds. reset_aprod calls set_aprod for each own
 * city that is idle ("CNUT") or whose threat el exceeds fl. set_aprod counts cities and units
 * around the city and tries a fixed sequence of forced picks. If none applies, it scores the types
 * the city can build. It then applies extra rules for the "EAUNITS" and "EEUNITS" sets and calls
 * setProduction only on a change. Each do { } while (false) block runs once and uses break to skip
 * its rule; once do_frc is true, every later pick rule is skipped.
 */
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.ai.edie;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.map;
namespace com.zennedex.empire.newengine.ai.edie {
	public class ProductionManager {
		public readonly EDIEPlayer player_;
		public readonly ACDatManager cdat_;
		private readonly CSubLog logger_ = null;
		public ProductionManager(EDIEPlayer player) {
			this.player_ = player;
			logger_ = new CSubLog("ProductionManager", player_.realLog_);
			cdat_ = player_.cdat_;
		}
		public void reset_aprod() {
			int k;
			for (k = 0; k < player_.cities_.Count; k++) {
				CProducerUnit citi_k = player_.cities_[k];
				ACDat a_city = cdat_.get(citi_k.gid_);
				if (citi_k.producing_ == "CNUT" || a_city.f.threat.el > a_city.f.threat.fl) {
					set_aprod(citi_k, a_city);
				}
			}
			return;
		}
		public void set_aprod(CProducerUnit cptr, ACDat cdata) {
			string utyp_id = null;
			// Counts, per type, how many of the player's other cities build it. Every type this
			// city can build, plus "CNUT", starts at zero.
			ADictStringInt cities_ct = new ADictStringInt();
			cities_ct.SetValue("CNUT", 0);
			System.Collections.Generic.List<string> list_opts = cptr.entry_.produceables();
			int unt_k;
			for (unt_k = 0; unt_k < list_opts.Count; unt_k++) {
				cities_ct.SetValue(list_opts[unt_k], 0);
			}
			// Starts at 1 to count this city, which the loop skips, among own cities on its land
			// mass.
			int cit_ct = 1;
			int r_city_ct = 0;
			int rmtn_cit_ct = 0;
			int e_cap_city_ct = 0;
			int num_citys = 0;
			// Distance to the nearest city not owned by the player, unowned ones included; 9999 if
			// there is none. It is updated before cptr itself is skipped.
			int near_city = 9999;
			CLoc cptr_loc = cptr.getLoc();
			int mLandMassId = player_.cheat_.getLandMassId(player_.position_, cptr_loc);
			int ib_c;
			for (ib_c = 0; ib_c < player_.knownCitiesVec_.Count; ib_c++) {
				CProducerUnit ib_ctmp = player_.knownCitiesVec_[ib_c];
				CLoc ib_locv = ib_ctmp.getLoc();
				if (ib_ctmp.owner_ != player_.position_) near_city = System.Math.Min(near_city, player_.mapUtil_.getLocRange(cptr_loc, ib_locv));
				if (cptr.gid_ == ib_ctmp.gid_) continue;
				if (ib_ctmp.owner_ == player_.position_) {
					string codv = "CNUT";
					if (ib_ctmp.producing_ == "CNUT") num_citys++;
					else {
						codv = ib_ctmp.producing_;
					}
					cities_ct.SetValue(codv, cities_ct.valueOf(codv) + 1);
				}
				// On the same land mass, owner -1 counts as unowned and any other owner as rival.
				// Own cities raise cit_ct, and also rmtn_cit_ct if they build a type whose lsaCode
				// is "L".
				if (player_.cheat_.getLandMassId(player_.position_, ib_locv) == mLandMassId) {
					if (ib_ctmp.owner_ == -1) e_cap_city_ct++;
					else if (ib_ctmp.owner_ != player_.position_) r_city_ct++;
					else {
						cit_ct++;
						if (ib_ctmp.producing_ != "CNUT" && player_.query_.unitQuery(ib_ctmp.producing_).lsaCode() == "L") rmtn_cit_ct++;
					}
				}
			}
			bool is_crwd = checkCrowded(cptr_loc);
			int cur_ctbt = 0;
			int cur_totbt = 0;
			// Only the "EAUNITS" and "EEUNITS" sets weigh forces on this land mass. Each owned
			// spot (into cur_totbt) or own unit (into cur_ctbt) scores 2, or 3 for "AR". For other
			// sets both values are -1, which selects the first force test below.
			if (player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS") {
				int id_sp;
				for (id_sp = 0; id_sp < player_.spots_.Count; id_sp++) {
					CUnit id_sptmp = player_.spots_[id_sp];
					if (id_sptmp.owner_ == -1) continue;
					if (player_.cheat_.getLandMassId(player_.position_, id_sptmp.getLoc()) == mLandMassId) {
						int xsp = 2;
						if (id_sptmp.utype_ == "AR") xsp = 3;
						cur_totbt += xsp;
						near_city = System.Math.Min(near_city, player_.mapUtil_.getLocRange(cptr_loc, id_sptmp.getLoc()));
					}
				}
				int id_un;
				for (id_un = 0; id_un < player_.units_.Count; id_un++) {
					CUnit id_untmp = player_.units_[id_un];
					if (player_.cheat_.getLandMassId(player_.position_, id_untmp.getLoc()) != mLandMassId) continue;
					int xun = 2;
					if (id_untmp.utype_ == "AR") xun = 3;
					cur_ctbt += xun;
				}
			} else {
				cur_ctbt = -1;
				cur_totbt = -1;
			}
			int totvec_tgt = 0;
			ADictStringInt sub_ct = new ADictStringInt();
			System.Collections.Generic.List<string> list_all = player_.query_.getAllTypes();
			for (int i_lp = 0; i_lp < list_all.Count; i_lp++) {
				// Weight = units owned + 2 × other cities building the type + 1. For example, 3
				// units and 2 cities give 8. The +1 keeps it at least 1 for the score division,
				// and later rules subtract it to get the raw count back.
				int inc_l = player_.countUnits(list_all[i_lp]) + cities_ct.valueOf(list_all[i_lp]) * 2 + 1;
				totvec_tgt += inc_l;
				sub_ct.SetValue(list_all[i_lp], inc_l);
				logger_.info("PRODCHK: " + list_all[i_lp] + " " + inc_l.ToString());
			}
			bool do_frc = false;
			// Forces a land pick when fl falls short. For other sets the bar is fl < 2·el + 4 per
			// rival city + 2 per unowned city; el 3 with one rival and two unowned cities gives
			// 14. For EA sets it is fl < 2·el, or own weight plus land-building cities below twice
			// the spot weight plus the rival and unowned city counts.
			if (cur_ctbt == -1 && cdata.f.threat.fl < cdata.f.threat.el * 2 + r_city_ct * 4 + e_cap_city_ct * 2)
				do_frc = true;
			else if (cur_ctbt != -1 && (cdata.f.threat.fl < cdata.f.threat.el * 2 || cur_ctbt + rmtn_cit_ct < 2 * (cur_totbt + r_city_ct + e_cap_city_ct))) {
				do_frc = true;
			}
			if (do_frc) {
				// Other sets always force "IN". EA sets keep an "AR"/"IN" specialty or current
				// build; otherwise they choose "IN" when at most two land-building cities exist or
				// the "IN" ratio beats "AR", and "AR" otherwise.
				if (player_.query_.unitSetKey() != "EAUNITS" && player_.query_.unitSetKey() != "EEUNITS")
					utyp_id = "IN";
				else {
					if (cptr.specialty_ == "AR" || cptr.specialty_ == "IN") utyp_id = cptr.specialty_;
					else if (cptr.producing_ == "AR" || cptr.producing_ == "IN") utyp_id = cptr.producing_;
					else if (rmtn_cit_ct <= 2 || player_.uratio.valueOf("IN") > player_.uratio.valueOf("AR")) utyp_id = "IN";
					else utyp_id = "AR";
				}
			}
			if (!do_frc && player_.query_.unitSetKey() != "EBUNITS") {
				// Forced when the raw "FI" and "BO" counts sum to zero or less; a missing key
				// counts as 0. In EA sets, a city without an "FI"/"BO" specialty gets "BO" unless
				// random_.nextInt(4) returns 0.
				do {
					int navy_upgr_cnt = 0;
					if (sub_ct.ContainsKey("FI"))
						navy_upgr_cnt = sub_ct.valueOf("FI") - 1;
					int aircraft_up_cnt = 0;
					if (sub_ct.ContainsKey("BO"))
						aircraft_up_cnt = sub_ct.valueOf("BO") - 1;
					if ((navy_upgr_cnt + aircraft_up_cnt) > 0) break;
					if (player_.query_.unitSetKey() != "EAUNITS" && player_.query_.unitSetKey() != "EEUNITS")
						utyp_id = "FI";
					else {
						if (cptr.specialty_ == "FI" || cptr.specialty_ == "BO") utyp_id = cptr.specialty_;
						else if (player_.random_.nextInt(4) != 0) utyp_id = "BO";
						else utyp_id = "FI";
					}
					do_frc = true;
				} while (false);
			}
			logger_.info("Mass City Count: " + player_.cheat_.getCityLandMassCount(player_.position_, mLandMassId).ToString());
			do {
				// A coastal city builds "TR" only when the raw "TR" count is zero and
				// getCityLandMassCount for this mass is not above cit_ct.
				if (do_frc || sub_ct.valueOf("TR") - 1 != 0 || !player_.map_.next2Sea(cptr_loc) || player_.cheat_.getCityLandMassCount(player_.position_, mLandMassId) > cit_ct) break;
				if (player_.map_.next2Sea(cptr.getLoc())) {
					utyp_id = "TR";
					do_frc = true;
				}
			} while (false);
			if (!do_frc) {
				do {
					// Forces "IN" only when no other city builds it and either "CI" has a nonzero
					// weight above 1 or the raw count is below 3. EA sets add "AR" to that count,
					// hence the -2.
					int ct_in = 0;
					if (cities_ct.ContainsKey("IN"))
						ct_in = cities_ct.valueOf("IN");
					if (ct_in > 0) break;
					int sub_ctIN;
					if (player_.query_.unitSetKey() != "EAUNITS" && player_.query_.unitSetKey() != "EEUNITS")
						sub_ctIN = sub_ct.valueOf("IN") - 1;
					else
						sub_ctIN = sub_ct.valueOf("IN") + sub_ct.valueOf("AR") - 2;
					if (sub_ct.valueOf("CI") > 1 || sub_ctIN < 3) {
						utyp_id = "IN";
						do_frc = true;
					}
				} while (false);
			}
			if (!do_frc) {
				do {
					if (cities_ct.valueOf("TR") > 0) break;
					if (!player_.map_.next2Sea(cptr_loc)) break;
					utyp_id = "TR";
					do_frc = true;
				} while (false);
			}
			int maxscore = 0;
			if (!do_frc) {
				utyp_id = null;
				// Scoring runs only while dumb_out is below 2 or units are fewer than cities, and
				// rdWeight_ is below 200. Otherwise utyp_id stays null, which leads to "CNUT".
				if ((player_.dumb_out < 2 || player_.units_.Count < player_.cities_.Count) && player_.rdWeight_ < 200) {
					System.Collections.Generic.List<string> unit_types = cptr.entry_.produceables();
					for (int i_ut = 0; i_ut < unit_types.Count; i_ut++) {
						int prod_tm = -1;
						string ccodv = unit_types[i_ut];
						if (ccodv == "CNUT") continue;
						UnitQueryI typeQuery = player_.query_.unitQuery(ccodv);
						// The current build uses its remaining turns, at least 1, so the later
						// division never sees 0. A prod_time of -1 skips the type, and so does any
						// "S" type in a city not next to sea.
						if (ccodv == cptr.producing_)
							prod_tm = System.Math.Max(1, cptr.turnsToCompletion_);
						else
							prod_tm = this.prod_time(cptr, ccodv, true);
						if (prod_tm == -1 || !player_.map_.next2Sea(cptr_loc) && typeQuery.lsaCode() == "S")
							continue;
						// Integer math. With uratio 20, totvec_tgt 40, s_uratio 200 and sub_ct 4:
						// 100·20·40/800 = 100. This is then scaled by contProduce/prod_tm. Only a
						// strictly higher score replaces the pick, so ties keep the earlier type.
						int c_score = 100 * player_.uratio.valueOf(ccodv) * totvec_tgt / (player_.s_uratio * sub_ct.valueOf(ccodv));
						c_score = c_score * cptr.entry_.contProduce(unit_types[i_ut]) / prod_tm;
						// "IN" and "AR" drop to an eighth when crowded. If near_city is 40 the
						// score is multiplied by 20/40; beyond 50 the factor stays at 20/50.
						if (ccodv == "IN" || ccodv == "AR") {
							if (is_crwd) c_score = c_score / 8;
							if (near_city > 20)
								c_score = c_score * 20 / System.Math.Min(near_city, 50);
						}
						if (c_score > maxscore) {
							maxscore = c_score;
							utyp_id = unit_types[i_ut];
						}
					}
				}
				// In EA sets, while fewer than one city in five is idle, the pick is dropped if
				// efficiency_ − rdWeight_ + 10 × (CNUT time − 1) is negative.
				if ((player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS") && (num_citys * 5 < player_.cities_.Count)) {
					int e_time = this.prod_time(cptr, "CNUT", true) - 1;
					if (cptr.efficiency_ - player_.rdWeight_ + e_time * 10 < 0) utyp_id = null;
				}
			}
			if ((player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS")) {
				// Below efficiency 100, the pick is dropped when integer division shows a gap.
				// Efficiency 0 always drops. With initProduce 20, efficiency 10 gives 200 > 1 +
				// 181, so it drops; efficiency 50 gives 40, which is not above 1 + 39, so it is
				// kept.
				if ((utyp_id != null && cptr.efficiency_ < 100 && (cptr.efficiency_ == 0 || cptr.entry_.initProduce(utyp_id) * 100 / cptr.efficiency_ > (1 + cptr.entry_.initProduce(utyp_id) * 100 / (cptr.efficiency_ + 1)))))
					utyp_id = null;
			}
			string c_new = "CNUT";
			if (utyp_id != null) c_new = utyp_id;
			string c_cur = "CNUT";
			if (cptr.producing_ != "CNUT") c_cur = cptr.producing_;
			// maxscore stays 0 for forced picks, so a forced land pick also lands here when
			// near_city > 20. In that case a changed land pick is applied only if isLand and fl <
			// el; otherwise the city is set to "CNUT".
			if ((player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS") && c_new != "CNUT" && utyp_id != null && player_.query_.unitQuery(utyp_id).lsaCode() == "L" && near_city > 20 && maxscore < 50) {
				if (c_new != c_cur) {
					if (player_.query_.unitQuery(utyp_id).isLand() && cdata.f.threat.fl < cdata.f.threat.el) {
						player_.setProduction(cptr.gid_, c_new);
						logger_.info("PRODUCE:" + c_new);
					} else {
						player_.setProduction(cptr.gid_, "CNUT");
						logger_.info("PRODUCE: NONE (SC)");
					}
				}
			} else {
				// setProduction is called only on a real change: either clearing a busy city or
				// switching to a different type.
				if ((utyp_id == null && cptr.producing_ != "CNUT") || (utyp_id != null && utyp_id != cptr.producing_)) {
					player_.setProduction(cptr.gid_, c_new);
					logger_.info("PRODUCE:" + c_new);
				}
			}
			logger_.info("DONE PROD " + c_new);
			logger_.info("Cities Total : " + player_.cities_.Count.ToString());
		}
		private bool checkCrowded(CLoc loc) {
			// Returns false as soon as one neighbour with terrain L, R, V, F or C is not wasteland
			// and whoIsAt finds nothing there. With no such neighbours at all, the location counts
			// as crowded.
			System.Collections.Generic.List<CLoc> locs = player_.map_.getSurrounding(loc);
			for (int i = 0; i < locs.Count; i++) {
				CLoc l = locs[i];
				string t = player_.map_.getMapLocation(l.x, l.y);
				if (t != null && armorCanMove(t) && !player_.map_.isWasteland(l)) {
					CUnit u = whoIsAt(l);
					if (u == null)
						return false;
				}
			}
			return true;
		}
		public int prod_time(CProducerUnit cptr, string stype, bool initial) {
			return player_.query_.prodTime(cptr.gid_, stype, initial);
		}
		private CUnit whoIsAt(CLoc l) {
			// Checks own cities, then spots, then units whose cunits_ list is empty, and returns
			// the first one at l, or null.
			CUnit found = null;
			int i;
			for (i = 0; i < player_.cities_.Count; i++) {
				CProducerUnit tmp = player_.cities_[i];
				if (tmp.getLoc().areEqual(l)) {
					found = tmp;
					return found;
				}
			}
			for (i = 0; i < player_.spots_.Count; i++) {
				CUnit tmp = player_.spots_[i];
				if (tmp.getLoc().areEqual(l)) {
					found = tmp;
					return found;
				}
			}
			for (i = 0; i < player_.units_.Count; i++) {
				CUnit tmp = player_.units_[i];
				if (tmp.cunits_.Count == 0) {
					if (tmp.getLoc().areEqual(l)) {
						found = tmp;
						return found;
					}
				}
			}
			return found;
		}
		private bool armorCanMove(string t) {
			return (t == "L" || t == "R" || t == "V" || t == "F" || t == "C");
		}
	}
}
