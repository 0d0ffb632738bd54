/*
 * Chooses, stores and carries out a standing order for each unit of one AI player. do_aorder is
 * the entry point for each unit: calc_neword keeps the stored order or clears it, recalc_neword
 * tries proj_ord and otherwise the scorer for the unit's movement class (calc_land_ord,
 * calc_air_ord, calc_trans_ord or calc_sea_ord), and process_aorder turns the stored order into
 * unit commands, looping while they report that the unit can go on. Before most moves cmd_tactical
 * scores the unit's square and its eight neighbours with eval_mloc and may replace the order with
 * a single step. Shared state is the order_ok flags, which a pick switches off until calc_neword
 * resets them, and the per-city load and wait counters in cdat_, which set_aorder_l and
 * cleaningOldOrder keep in step with stored AR_LOAD and TR_WAIT orders. The second constructor and
 * the two encode methods read and write those flags and the stored orders.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.order;
using com.zennedex.empire.common.game.player;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.loops;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.util.random;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.ai.edie;


namespace com.zennedex.empire.newengine.ai.edie
{
    /**
     * Stores and defines all orders for an AI player.
     */
    public class AOrdManager
    {
        /// <summary>
        /// Owning player; every map, unit, city and random query in this class goes through it.
        /// </summary>
        private readonly EDIEPlayer player_;
        /// <summary>
        /// Per-city data looked up by city gid; its load and wait counters are raised by
        /// set_aorder_l and recalcLoadAndWait and lowered by cleaningOldOrder.
        /// </summary>
        private readonly ACDatManager cdat_;
        private readonly CSubLog logger_;

        /// <summary>
        /// Radius for sea exploration. It is also the repair distance limit for land units and, in
        /// find_disband_unit, the enemy distance beyond which a unit's keep score is scaled down.
        /// </summary>
        const int SEA_EXPLORE_RANGE = 20;
        /// <summary>
        /// Search radius handed to find_explore_loc for units of type "TR".
        /// </summary>
        const int TRANSPORT_EXPLORE_RANGE = 6;
        /// <summary>
        /// Used both as the load range for land units and as a plain number in several scores:
        /// target values, the coastal pickup score base, the patrol enemy-distance base and a
        /// carrier's base weight in find_newbase.
        /// </summary>
        const int BASE_LOAD_RANGE = 25;

        /// <summary>
        /// Built with MX_SEARCH; do_aorder resets it for each unit and ends its execute loop once
        /// loopCheck() fails.
        /// </summary>
        private readonly LoopCheck loopCheck_;
        /// <summary>
        /// Value of a "TR" target in most tgt_val rows. It dwarfs every other entry (at most 120),
        /// so a reachable "TR" almost always wins an attack comparison and, through dist + 110 -
        /// uValue, drives the remaining search range below zero.
        /// </summary>
        public const int TR_AGGRESS = 2500;
        /// <summary>
        /// In eval_mloc, an own city with a city-capturing enemy unit at most this many squares
        /// away counts as threatened and scores -10.
        /// </summary>
        const int PROXIMITY_WAIVER = 2;
        /// <summary>
        /// Shared number: the unit count above which overProductionCheck uses dumb_out, the size of
        /// find_newbase's table, the default land attack ranges, and the bound of the random
        /// explore and base-morph checks.
        /// </summary>
        const int NS_BASE = 50;
        /// <summary>
        /// Number of rings searched by find_inv_loc (rings 0 to 10) and the bound handed to
        /// loopCheck_.
        /// </summary>
        const int MX_SEARCH = 10;
        const int FAIL_COUNT = 10;

        /** Attributes */
        public const string ORD_OK_ATTR_PREFIX = "OOK";

        //  Order Letter Map
        const string NEVER_WILL = "NW";
        /// <summary>
        /// Codes returned by examineMovementResults. Every caller here only tests for GO_4_IT, so
        /// the other three all end the unit's processing alike.
        /// </summary>
        const string NO_REPEAT = "NR";
        const string NEXT_TURN = "NT";
        const string GO_4_IT = "G4";

        /// <summary>
        /// Holds one AOrd per unit gid, with lookups by order type.
        /// </summary>
        public readonly AOrdStorage storage_ = new AOrdStorage();

        /// <summary>
        /// Raised once per order-list walk (vecWalks) and once per entry visited (vecTotals)
        /// throughout this class.
        /// </summary>
        public int vecWalks = 0;
        public int vecTotals = 0;
        public int cumVecWalks = 0;
        public int cumVecTotals = 0;

        /// <summary>
        /// Re-enables all order types. A type is switched off once a unit has been given it, so
        /// later recalculations for the same unit try something else.
        /// </summary>
        public void resetOrderOk()
        {
            // calc_neword calls this whenever the unit or its square changes, then switches load,
            // coast, explore and patrol off again when the player has no "TR" units or exploration
            // is off.
            for(int i=0;i<AIOrderType.N_ARD;i++) order_ok[i] = true;
        }

        /// <summary>
        /// Unit id and square of the last full reset in calc_neword; while one unit stays on the
        /// same square across calls, its spent order_ok flags stay spent and it is not rechecked
        /// for projects.
        /// </summary>
        uint last_unit_calced = 0;
        CLoc last_loc_calced = null;
        /// <summary>
        /// One flag per AIOrderType, indexed by value_.
        /// </summary>
        private readonly bool[] order_ok = new bool[AIOrderType.N_ARD];

        /* Selector Control */
        private readonly int[] myV = new int[9];
        /// <summary>
        /// Scratch arrays for cmd_tactical: indexes 0 to 7 hold the eight neighbour squares by
        /// direction and index 8 the unit's own square, with myV holding their scores.
        /// </summary>
        private readonly CLoc[] myTloc = new CLoc[9];
        /// <summary>
        /// Attack value table: the outer key is the attacker's utype_, the inner key the target's
        /// utype_. buildMaps fills it once and the land, air and sea scorers read it.
        /// </summary>
        private readonly Dictionary<string, ADictStringInt> tgt_val = new Dictionary<string, ADictStringInt>();

        /// <summary>
        /// A new manager starts with every order_ok flag false; calc_neword resets them before the
        /// first pick, since last_loc_calced is still null.
        /// </summary>
        public AOrdManager(EDIEPlayer player)
        {
            player_ = player;
            logger_ = new CSubLog("AordManager",player_.realLog_);
            cdat_ = player_.cdat_;
            loopCheck_ = new LoopCheck(MX_SEARCH,logger_);

            // Must run before any scoring, because the scorers index tgt_val by unit type.
            buildMaps();
        }

        private void buildMaps()
        {
            // True for the EBUNITS and ESUNITS unit sets; it only changes the "CI" and "FI"
            // targets in the "FI" row.
            bool isE = (player_.query_.unitSetKey() == "EBUNITS" || player_.query_.unitSetKey() == "ESUNITS");
            ADictStringInt blank = null;

            // Row for "CI" attackers: every target is worth 0, so such a unit's attack score comes
            // only from distance, the random term and ival.
            blank = new ADictStringInt();
            tgt_val.Add("CI", blank);
            blank.SetValue("CI",0); blank.SetValue("IN",0); blank.SetValue("FI",0);
            blank.SetValue("TR",0); blank.SetValue("DE",0); blank.SetValue("SU",0);
            blank.SetValue("CR",0); blank.SetValue("BB",0); blank.SetValue("AC",0);
            blank.SetValue("AR",0); blank.SetValue("BO",0); blank.SetValue("AB",0);
            blank.SetValue("SS",0);

            blank = new ADictStringInt();
            tgt_val.Add("IN", blank);
            // The "IN" and "AR" rows match except for two targets: "IN" values "AR" at 70 and "BO"
            // at 65, while "AR" values them at 85 and 10.
            blank.SetValue("CI",120); blank.SetValue("IN", 80); blank.SetValue("FI", 60);
            blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE",85); blank.SetValue("SU",0);
            blank.SetValue("CR",0); blank.SetValue("BB",0); blank.SetValue("AC",100);
            blank.SetValue("AR", 70); blank.SetValue("BO",65); blank.SetValue("AB",100);
            blank.SetValue("SS",0);

            blank = new ADictStringInt();
            tgt_val.Add("FI", blank);
            // Example: in the EBUNITS set a "FI" attacker values a "CI" target at 0 and a "FI"
            // target at 35; in other sets at 25 and 30.
            blank.SetValue("CI", (isE ? 0 : BASE_LOAD_RANGE)); blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE",35);
            blank.SetValue("SU", 40); blank.SetValue("CR",30); blank.SetValue("BB",BASE_LOAD_RANGE);
            blank.SetValue("AC", NS_BASE); blank.SetValue("IN",30); blank.SetValue("AR", 35);
            blank.SetValue("FI", (isE ? 35 : 30)); blank.SetValue("BO", 45); blank.SetValue("AB", NS_BASE);
            blank.SetValue("SS", 40);

            // A "TR" attacker values only other "TR" units, at NS_BASE (50).
            blank = new ADictStringInt(); // TR
            tgt_val.Add("TR", blank);
            blank.SetValue("CI",0); blank.SetValue("IN", 0); blank.SetValue("FI", 0);
            blank.SetValue("TR",NS_BASE); blank.SetValue("DE", 0); blank.SetValue("SU", 0);
            blank.SetValue("CR",0); blank.SetValue("BB",0); blank.SetValue("AC", 0);
            blank.SetValue("AR",0); blank.SetValue("BO",0);
            blank.SetValue("AB",0); blank.SetValue("SS", 0);

            blank = new ADictStringInt(); // DE
            tgt_val.Add("DE", blank);
            blank.SetValue("CI",0); blank.SetValue("IN", 0); blank.SetValue("TR", TR_AGGRESS);
            blank.SetValue("DE",75); blank.SetValue("SU",90); blank.SetValue("CR",NS_BASE);
            blank.SetValue("BB",0); blank.SetValue("AC", NS_BASE); blank.SetValue("AR",0);
            blank.SetValue("FI",30); blank.SetValue("BO",35); blank.SetValue("AB", 0);
            blank.SetValue("SS", 90);

            // The "SU" and "SS" rows hold the same numbers.
            blank = new ADictStringInt(); // SU
            tgt_val.Add("SU", blank);
            blank.SetValue("CI",0); blank.SetValue("IN", 0); blank.SetValue("FI", 0);
            blank.SetValue("TR", TR_AGGRESS); blank.SetValue("DE", BASE_LOAD_RANGE); blank.SetValue("SU", 60);
            blank.SetValue("CR",85); blank.SetValue("BB",100); blank.SetValue("AC", 100);
            blank.SetValue("AR",0); blank.SetValue("BO",0);
            blank.SetValue("AB",0); blank.SetValue("SS", 60);

            blank = new ADictStringInt(); // SS
            tgt_val.Add("SS", blank);
            blank.SetValue("CI",0); blank.SetValue("IN", 0); blank.SetValue("FI", 0);
            blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE",BASE_LOAD_RANGE); blank.SetValue("SU", 60);
            blank.SetValue("CR", 85); blank.SetValue("BB", 100); blank.SetValue("AC", 100);
            blank.SetValue("AR",0); blank.SetValue("BO",0);
            blank.SetValue("AB",0); blank.SetValue("SS", 60);

            // The "CR" and "BB" rows differ only in their "DE", "SU", "CR", "BB" and "SS" targets.
            blank = new ADictStringInt(); // CR
            tgt_val.Add("CR", blank);
            blank.SetValue("CI", 0); blank.SetValue("IN", BASE_LOAD_RANGE); blank.SetValue("FI", 10);
            blank.SetValue("TR", TR_AGGRESS); blank.SetValue("DE", 75); blank.SetValue("SU", NS_BASE);
            blank.SetValue("CR", 70); blank.SetValue("BB", BASE_LOAD_RANGE); blank.SetValue("AC", 100);
            blank.SetValue("AR", 30); blank.SetValue("BO", 15); blank.SetValue("AB", 100);
            blank.SetValue("SS", NS_BASE);

            blank = new ADictStringInt(); // BB
            tgt_val.Add("BB", blank);
            blank.SetValue("CI", 0); blank.SetValue("IN", BASE_LOAD_RANGE); blank.SetValue("FI", 10);
            blank.SetValue("TR", TR_AGGRESS); blank.SetValue("DE", 80); blank.SetValue("SU", 10);
            blank.SetValue("CR", 80); blank.SetValue("BB", 90); blank.SetValue("AC", 100);
            blank.SetValue("AR", 30); blank.SetValue("BO", 15); blank.SetValue("AB", 100);
            blank.SetValue("SS", 10);

            blank = new ADictStringInt(); // AC
            tgt_val.Add("AC", blank);
            blank.SetValue("CI", 0); blank.SetValue("IN", 0); blank.SetValue("FI", 10);
            blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE",80); blank.SetValue("SU",0);
            blank.SetValue("CR",30); blank.SetValue("BB",30); blank.SetValue("AC", NS_BASE);
            blank.SetValue("AR",0); blank.SetValue("BO",15); blank.SetValue("AB",0);
            blank.SetValue("SS",0);

            blank = new ADictStringInt(); // AR
            tgt_val.Add("AR", blank);
            blank.SetValue("CI",120); blank.SetValue("IN", 80); blank.SetValue("FI", 60);
            blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE",85); blank.SetValue("SU",0);
            blank.SetValue("CR",0); blank.SetValue("BB",0); blank.SetValue("AC", 100);
            blank.SetValue("AR", 85); blank.SetValue("BO",10); blank.SetValue("AB", 100);
            blank.SetValue("SS", 0);

            // A "BO" attacker values a "CI" target at 50 and another "BO" at 0.
            blank = new ADictStringInt(); // BO
            tgt_val.Add("BO", blank);
            blank.SetValue("CI", 50); blank.SetValue("IN", BASE_LOAD_RANGE); blank.SetValue("FI", 0);
            blank.SetValue("TR",TR_AGGRESS); blank.SetValue("DE", 45); blank.SetValue("SU", 40);
            blank.SetValue("CR", 40); blank.SetValue("BB", 45); blank.SetValue("AC", NS_BASE);
            blank.SetValue("AR", 35); blank.SetValue("BO", 0); blank.SetValue("AB", NS_BASE);
            blank.SetValue("SS", 40);

            // The "AB" row is all zeros, like the "CI" row.
            blank = new ADictStringInt(); // AB
            tgt_val.Add("AB", blank);
            blank.SetValue("CI", 0); blank.SetValue("IN", 0); blank.SetValue("FI", 0);
            blank.SetValue("TR",0); blank.SetValue("DE",0); blank.SetValue("SU",0);
            blank.SetValue("CR",0); blank.SetValue("BB",0); blank.SetValue("AC", 0);
            blank.SetValue("AR",0); blank.SetValue("BO",0); blank.SetValue("AB", 0);
            blank.SetValue("SS",0);
        }

        /// <summary>
        /// Delegates to storage_, passing the owning player.
        /// </summary>
        public void checkOrders()
        {
            storage_.checkOrders(player_);
        }

        /// <summary>
        /// Drops a unit's stored order: it returns the order's load or wait share to the city
        /// counters, takes the unit out of its project's assignment count, then deletes the record.
        /// Nothing happens when no record exists.
        /// </summary>
        public void remove_order(uint gid)
        {
            AOrd ord = storage_.getAOrdNoAdd(gid);
            if (ord != null)
            {
                CUnit aiunit = player_.getUnit(gid);
                // cleaningOldOrder needs the unit's portage or capacity, so the city counters are
                // only lowered while the unit can still be found.
                if(aiunit != null) cleaningOldOrder(aiunit,ord);
                // The unit no longer counts in its project either.
                if (ord.pidx != AProj.NO_PROJ) player_.aproj_.getProj(ord.pidx).n_asgn -= 1;
                storage_.removeAOrd(ord);
            }
        }

        public void clr_aorder_l(CUnit aiunit)
        {
            set_aorder(aiunit.gid_, AIOrderType.ARD_NONE);
        }

        /// <summary>
        /// Gives a unit a bare order type; choosing ARD_NONE also calls clear() on the record
        /// before it is stored through set_aorder_l.
        /// </summary>
        public void set_aorder(uint unum, AIOrderType order)
        {
            AOrd aptr = storage_.locate_aorder(unum).copy();
            CUnit aiunit = player_.getUnit(unum);
            // No order is stored for a gid that the player cannot resolve to a unit.
            if(aiunit == null) return;

            aptr.otype_ = order;
            if(order == AIOrderType.ARD_NONE) aptr.clear();
            set_aorder_l(aiunit,aptr);

            return;
        }

        /// <summary>
        /// Path through which orders are written: it lowers the city counters for the stored order,
        /// stores the new one, then raises the counters for the new one, so each change keeps them
        /// in step with the stored AR_LOAD and TR_WAIT orders.
        /// </summary>
        private void set_aorder_l(CUnit aiunit, AOrd tnaord)
        {
            AOrd aptr = storage_.locate_aorder(tnaord.gid_);

            cleaningOldOrder(aiunit,aptr);

            aptr = storage_.setOrder(aptr.gid_, tnaord);

            // A land unit asking for pickup (AR_LOAD or AR_COAST) resets every "TR" unit in the
            // getExplorers list to ARD_NONE, so those transports get a fresh order the next time
            // they are processed.
            if (aptr.otype_ == AIOrderType.ARD_AR_LOAD || aptr.otype_ == AIOrderType.ARD_AR_COAST)
            {
                if (aptr.otype_ == AIOrderType.ARD_AR_LOAD)
                {
                    ACDat tda = cdat_.get(aptr.tord.cgid_);
                    // Adds the unit's portage to the city's demand, capped at 0xff (255): a count
                    // of 254 plus portage 2 gives 255.
                    tda.f.n_ar_load = Math.Min(tda.f.n_ar_load + aiunit.entry_.portage(), 0xff);
                }

                List<AOrd> explorers = storage_.getExplorers();
                for (int i = 0; i < explorers.Count; i++)
                {
                    AOrd aiOrd = explorers[i];
                    CUnit explUnit = player_.getUnit(aiOrd.gid_);
                    if (explUnit != null && explUnit.utype_ == "TR") set_aorder(aiOrd.gid_, AIOrderType.ARD_NONE);
                }
            }
            else if (aptr.otype_ == AIOrderType.ARD_TR_WAIT)
            {
                // A waiting transport adds its realCapacity to the city's wait total, also capped
                // at 255.
                ACDat tda = cdat_.get(aptr.tord.cgid_);
                tda.f.n_tr_wait = Math.Min(tda.f.n_tr_wait + aiunit.realCapacity(), 0xff);
            }

            player_.elogger_.info("order For " + aiunit.name_ + " now " + aptr.otype_.desc_);
        }

        /// <summary>
        /// Undoes the counter raise for the old order, flooring at 0: n_ar_load 3 minus portage 4
        /// stays 0. The load share is lowered whenever getCity still finds the city, the wait share
        /// only when its owner_ is also this player's position_.
        /// </summary>
        private void cleaningOldOrder(CUnit aiunit, AOrd aord)
        {
            if (aord.otype_ == AIOrderType.ARD_AR_LOAD)
            {
                CProducerUnit city = player_.getCity(aord.tord.cgid_);
                if (city != null)
                {
                    ACDat tda = cdat_.get(aord.tord.cgid_);
                    tda.f.n_ar_load = Math.Max(tda.f.n_ar_load - aiunit.entry_.portage(), 0);
                }
            }
            else if (aord.otype_ == AIOrderType.ARD_TR_WAIT)
            {
                CProducerUnit city = player_.getCity(aord.tord.cgid_);
                if (city != null && city.owner_ == player_.position_)
                {
                    ACDat tda = cdat_.get(aord.tord.cgid_);
                    tda.f.n_tr_wait = Math.Max(tda.f.n_tr_wait - aiunit.realCapacity(), 0);
                }
            }
        }

        /// <summary>
        /// Thin wrapper over locate_aorder.
        /// </summary>
        public AOrd readAOrd(uint unum)
        {
            return storage_.locate_aorder(unum);
        }

        /// <summary>
        /// Resets every order that pullProjAOrd returns for the project to ARD_NONE, which also
        /// releases their city counter shares.
        /// </summary>
        public void clearOrdersForProject(int pidx)
        {
            List<AOrd> orders = storage_.pullProjAOrd(pidx);
            for (int i = 0; i < orders.Count; i++)
            {
                AOrd aiOrd = orders[i];
                set_aorder(aiOrd.gid_, AIOrderType.ARD_NONE);
            }
        }

        /// <summary>
        /// Walks every stored order and adds the share of each AR_LOAD and TR_WAIT order to its
        /// city's counters. It only adds, so the totals are right only when the counters start from
        /// zero; both types need the city to be owned by this player.
        /// </summary>
        public void recalcLoadAndWait()
        {
            vecWalks++;
            List<AOrd> laords = storage_.getListForWalk();
            for (int i = 0; i < laords.Count; i++)
            {
                vecTotals++;
                AOrd aord = laords[i];
                // Orders with no city target or no unit id have nothing to add.
                if (aord.tord.cgid_ == 0 || aord.gid_ == 0) continue;

                CProducerUnit city = player_.getAllKnownCityById(aord.tord.cgid_);

                // Recalc load and wait.
                CUnit aiUnit = player_.getUnit(aord.gid_);
                ACDat tda = cdat_.get(aord.tord.cgid_);
                if (aord.otype_ == AIOrderType.ARD_AR_LOAD && city != null && city.owner_ == player_.position_ && aiUnit != null)
                {
                    int to_set = tda.f.n_ar_load + aiUnit.entry_.portage();
                    tda.f.n_ar_load = Math.Min(to_set, byte.MaxValue);
                }
                else if (aord.otype_ == AIOrderType.ARD_TR_WAIT && city != null && city.owner_ == player_.position_ && aiUnit != null)
                {
                    // A unit whose capacity() is int.MaxValue adds 255 outright, which fills the
                    // counter at once.
                    int to_set = tda.f.n_tr_wait + ((aiUnit.entry_.capacity() == int.MaxValue) ? 255 : aiUnit.realCapacity());
                    tda.f.n_tr_wait = Math.Min(to_set, 255);
                }
            }
        }

        /*
         * Orders up to 'n_kill' of the least valued unloaded units, away from enemy units,
         * to be disbanded.
         */
        private void find_disband_unit(int n_kill)
        {
            // Only unloaded units whose order is AR_LOAD, AR_COAST, RANDOM, NONE or PATROL are
            // candidates; any other order keeps the unit. Each candidate gets a keep score and the
            // lowest scores are disbanded first, one per round.
            if (n_kill == 0) return;

            List<KeyValuePair<uint, int>> uvector = new List<KeyValuePair<uint, int>>();

            vecWalks++;
            List<AOrd> explorers = storage_.getListForWalk();
            for (int i = 0; i < explorers.Count; i++)
            {
                vecTotals++;
                AOrd aiOrd = explorers[i];
                CUnit aiUnit = player_.getUnit(aiOrd.gid_);
                if (aiUnit.hasLoad()) continue;

                // Base keep score is 100 plus a fifth of the unit value, lowered by order type.
                // Example: value 100 gives 120; AR_LOAD makes it 96, AR_COAST 60, RANDOM or NONE
                // 30, and PATROL keeps 120.
                int incZ = 100 + player_.value_of_unit(aiUnit) / 5;
                if (aiOrd.otype_ == AIOrderType.ARD_AR_LOAD)
                    incZ = incZ * 4 / 5;
                else if (aiOrd.otype_ == AIOrderType.ARD_AR_COAST)
                    incZ = incZ / 2;
                else if (aiOrd.otype_ == AIOrderType.ARD_RANDOM || aiOrd.otype_ == AIOrderType.ARD_NONE)
                    incZ = incZ / 4;
                else if (aiOrd.otype_ != AIOrderType.ARD_PATROL)
                    continue;

                // Belonging to a project raises the score by half: 96 becomes 144.
                if (aiOrd.pidx != AProj.NO_PROJ) incZ = incZ * 3 / 2;

                // Scales by the type's uratio share against its actual count, capped at 20000.
                // Example: score 144, uratio 2, 40 units, s_uratio 10 and three units of the type
                // give 144*2*40/(10*4) = 288; the more units of a type exist, the lower each
                // scores.
                incZ = Math.Min(20000, (incZ * player_.uratio.valueOf(aiUnit.utype_) * player_.units_.Count) / (player_.s_uratio * (1 + player_.countUnits(aiUnit.utype_))));

                // CHECK IF CLOSE TO ENEMY UNITS
                int localV = 1000;
                // localV ends as the distance to the nearest spotted non-city unit, or 1000 when
                // there is none; the scan stops early at 2 because such a unit is left out anyway.
                CLoc aiLoc = aiUnit.getLoc();
                for (int j = 0; j < player_.spots_.Count; j++)
                {
                    CUnit eptr = player_.spots_[j];
                    if (eptr.entry_.isCity()) continue;
                    localV = Math.Min(localV, player_.mapUtil_.getLocRange(aiLoc, eptr.getLoc()));
                    if (localV <= 2) break;
                }
                // Units far from any enemy lose keep score: at distance 30, a score of 288 becomes
                // 20*288/31 = 185.
                if (localV < 1000 && localV > SEA_EXPLORE_RANGE) incZ = (SEA_EXPLORE_RANGE * incZ) / (localV + 1);

                // Units within two squares of an enemy are never candidates.
                if (localV > 2)
                    uvector.Add(new KeyValuePair<uint, int>(aiOrd.gid_, incZ));
            }

            // Each round scans linearly for the smallest score, ties keeping the earlier entry,
            // removes it and orders it to disband; the loop stops after n_kill rounds or when
            // candidates run out.
            int iter_count = 0;
            while (iter_count++ < n_kill && uvector.Count > 0)
            {

                KeyValuePair<uint, int> client = uvector[0];

                // select victim to kill
                int index = 0;
                for (int i = 1; i < uvector.Count; i++)
                {
                    KeyValuePair<uint, int> kv = uvector[i];
                    if (kv.Value >= client.Value) continue;
                    client = kv;
                    index = i;
                }

                uvector.RemoveAt(index);

                set_aorder(client.Key, AIOrderType.ARD_DISBAND);
            }

            return;
        }

        /// <summary>
        /// Turns overproduction signals into a disband count. Example: 120 units with dumb_out 2
        /// and rdWeight_ 450 give 2 + 3 = 5, then 5*120/100 = 6, capped by 20 cities at 4. With
        /// fewer than five cities the cap is 0 and find_disband_unit returns at once.
        /// </summary>
        public void overProductionCheck()
        {
            int n_over = 0;


            if (player_.units_.Count > NS_BASE) n_over = player_.dumb_out;
            if (player_.rdWeight_ > 200) n_over += (player_.rdWeight_ - 100) / 100;

            if (n_over > 0)
            {
                // At most 10 before scaling by unit count, and at least 1 after it.
                n_over = Math.Min(n_over, 10);
                n_over = Math.Max(1, (n_over * player_.units_.Count) / 100);
                n_over = Math.Min(n_over, player_.cities_.Count / 5);

                find_disband_unit(n_over);
            }
        }

        /// <summary>
        /// Scores orders for "TR" units. bestv holds the best score so far and each later option
        /// must beat it, so the sections act in order: delivery target, repair or wait at coastal
        /// cities, coastal pickup (only while bestv &lt; 30) and exploration (only when nothing
        /// scored); the default is ARD_RANDOM.
        /// </summary>
        private void calc_trans_ord(CUnit aiunit, AOrd aord_ptr)
        {
            player_.elogger_.info("Checking Orders For " + aiunit.name_);

            // Notes TR:
            // Search order, wait, load, explore for land
            // Always prefer repair

            int bestv = 0;
            int canRepair = 0, repRange = 0;

            aord_ptr.otype_ = AIOrderType.ARD_RANDOM;

            bestv = 0;
            // load is what the transport carries; unloaded is its free room in realCapacity terms.
            int load = player_.getLoad(aiunit);
            int unloaded = aiunit.realCapacity() - load;

            if (load > 0)
            {
                /* Search Load Tasks */
                if (order_ok[AIOrderType.ARD_TR_TGT.value_])
                {
                    // A loaded transport first looks for a delivery target; load 3 with the
                    // landing square 40 away scores max(1, 90 - 40) = 50.
                    TrTgt tgt = find_trans_tgt(aiunit);
                    if (tgt != null)
                    {
                        aord_ptr.otype_ = AIOrderType.ARD_TR_TGT;
                        aord_ptr.tord.trt.set(tgt);
                        bestv = Math.Max(1, 30 * load - player_.mapUtil_.getLocRange(aiunit.getLoc(), tgt.iloc));
                        player_.elogger_.info("TR " + aiunit.name_ + " ordered " + aord_ptr.otype_ + " bestv: " + Convert.ToString(bestv));
                    }
                }
            }

            if (order_ok[AIOrderType.ARD_REPAIR.value_] && aiunit.dmg_ > 0)
            {
                // A crippled transport repairs at up to 200 squares and may not explore; a lightly
                // damaged one considers cities within 50. An undamaged one, or one with repair
                // switched off, gets repRange -1 so no city qualifies.
                if (aiunit.isCrippled())
                {
                    canRepair = 200;
                    order_ok[AIOrderType.ARD_EXPLORE.value_] = false;
                    repRange = 200;
                }
                else
                {
                    canRepair = 50;
                    repRange = 50;
                }
            }
            else
            {
                canRepair = 0;
                repRange = -1;
            }

            // A full transport can neither wait for more units nor fetch a coastal one.
            if (!(unloaded > 0))
            {
                order_ok[AIOrderType.ARD_TR_WAIT.value_] = false;
                order_ok[AIOrderType.ARD_TR_COAST.value_] = false;
            }

            player_.elogger_.info("TR " + aiunit.name_ + " Checking for unit loading");
            for (int i = 0; i < player_.cities_.Count; i++)
            {
                CProducerUnit city = player_.cities_[i];

                ACDat tda = cdat_.get(city.gid_);

                // Check for units
                if (player_.map_.next2Sea(city.getLoc()))
                {
                    player_.elogger_.info("For " + city + " " + order_ok[AIOrderType.ARD_TR_WAIT.value_] + " ld: " + Convert.ToString(tda.f.n_ar_load) + " > wt: " + Convert.ToString(tda.f.n_tr_wait));
                    int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), city.getLoc());

                    // Cities within repRange are repair candidates only; the others can only be
                    // wait candidates.
                    if (dist <= repRange)
                    {
                        int tmp_bestV = canRepair - dist + player_.random_.nextInt(2);
                        if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), city.getLoc(), aiunit.entry_.lsaCode()))
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_REPAIR;
                            aord_ptr.tord.cgid_ = city.gid_;
                            bestv = tmp_bestV;
                            // After a repair pick, later repair cities may be at most one square
                            // farther than this one.
                            repRange = Math.Min(repRange, dist + 1);
                            player_.elogger_.info("TR " + aiunit.name_ + " ordered " + aord_ptr.otype_.desc_ + " for " + city + " bestv: " + Convert.ToString(bestv));
                        }
                    }
                    else
                    {
                        // Waiting pays only where the city's load demand exceeds the capacity
                        // already waiting there.
                        if (order_ok[AIOrderType.ARD_TR_WAIT.value_] && tda.f.n_ar_load > tda.f.n_tr_wait)
                        {
                            // Example: 4 free slots, demand 6 against 2 waiting, 8 squares away
                            // and random 3 give 10 + 15*4 - 8 + 3 = 65. The floor of 2 keeps a
                            // distant city above 0.
                            int tmp_bestV = Math.Max(2, 10 + 15 * Math.Min(unloaded, (tda.f.n_ar_load - tda.f.n_tr_wait)) - dist + player_.random_.nextInt(10));
                            if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), city.getLoc(), aiunit.entry_.lsaCode()))
                            {
                                aord_ptr.otype_ = AIOrderType.ARD_TR_WAIT;
                                aord_ptr.tord.cgid_ = city.gid_;
                                bestv = tmp_bestV;
                                player_.elogger_.info("TR " + aiunit.name_ + " ordered " + aord_ptr.otype_.desc_ + " for " + city + " bestv: " + Convert.ToString(bestv));
                                // Already in the city: the "LA" order is issued at once and bestv
                                // rises by 10, which also raises the bar for a coastal pickup
                                // below.
                                if (dist == 0)
                                {
                                    player_.setAndExecuteUnitOrder(aiunit.gid_, new COrder("LA"));
                                    bestv = bestv + 10;
                                }
                            }
                        }
                    }
                }
            }

            // Coastal pickup score is max(2, 25 - dist + random(10)); 10 squares with random 4
            // give 19. The path is checked to the waiting unit's f_loc, the square the transport
            // sails to in process_aorder.
            if (order_ok[AIOrderType.ARD_TR_COAST.value_] && bestv < 30)
            {
                vecWalks++;
                {
                    List<AOrd> cords = storage_.getOrderList(AIOrderType.ARD_AR_COAST);
                    for (int j = 0; j < cords.Count; j++)
                    {
                        vecTotals++;
                        AOrd cord = cords[j];

                        // abort ends true only for a usable candidate: set true when the unit
                        // fits, set back to false when another transport's TR_COAST order already
                        // names it.
                        bool abort = false;
                        CUnit cunit = player_.getUnit(cord.gid_);
                        // A coastal unit is scored only if it fits the free room and no other
                        // transport's TR_COAST order already points at it.
                        if (cord.otype_ == AIOrderType.ARD_AR_COAST && unloaded >= cunit.entry_.portage())
                        {
                            abort = true;
                            vecWalks++;
                            foreach (AOrd scord in storage_.getOrderList(AIOrderType.ARD_TR_COAST))
                            {
                                vecTotals++;
                                if (scord.otype_ == AIOrderType.ARD_TR_COAST && scord.gid_ != aiunit.gid_ && scord.tord.ugid_ == cord.gid_)
                                {
                                    abort = false;
                                    break;
                                }
                            }
                        }
                        if (abort)
                        {
                            int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), cunit.getLoc());
                            int tmp_bestV = Math.Max(2, BASE_LOAD_RANGE - dist + player_.random_.nextInt(10));
                            if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), cord.tord.dual.f_loc, aiunit.entry_.lsaCode()))
                            {
                                aord_ptr.otype_ = AIOrderType.ARD_TR_COAST;
                                aord_ptr.tord.ugid_ = cord.gid_;
                                bestv = tmp_bestV;
                                player_.elogger_.info("TR " + aiunit.name_ + " ordered " + aord_ptr.otype_.desc_);
                            }
                        }
                    }
                }
            }

            // Exploration only when nothing else scored; the chosen square does not change bestv.
            if (order_ok[AIOrderType.ARD_EXPLORE.value_] && bestv < 1)
            {
                CLoc tempLoc = player_.find_explore_loc(aiunit, TRANSPORT_EXPLORE_RANGE);
                if (tempLoc != null)
                {
                    {
                        player_.elogger_.info(" Unexplored loc @ " + tempLoc.x + ", " + tempLoc.y);
                        aord_ptr.otype_ = AIOrderType.ARD_EXPLORE;
                        aord_ptr.tord.loc.set(tempLoc);
                        player_.elogger_.info("TR " + aiunit.name_ + " ordered " + aord_ptr.otype_);
                    }
                }
            }

            player_.elogger_.info("Order Set To " + aord_ptr.otype_.desc_);
        }

        /// <summary>
        /// Scores orders for land units. canRepair, canLoad, canAttackCity and canAttackBase start
        /// as distance limits (20, 25, 50 and 50, or -1 when that type is switched off) and shrink
        /// as better picks are found, so later candidates must be nearer.
        /// </summary>
        private void calc_land_ord(CUnit aiunit, AOrd aord_ptr)
        {
            // LAND variables

            int bestv = 0;
            int canRepair = 0;
            int canLoad = 0;
            int canAttackCity = 0;
            int canAttackBase = 0;

            aord_ptr.otype_ = AIOrderType.ARD_RANDOM;

            // CHECK REPAIR
            if (order_ok[AIOrderType.ARD_REPAIR.value_] && aiunit.dmg_ != 0)
                canRepair = SEA_EXPLORE_RANGE;
            else
                canRepair = -1;

            // CHECK LOAD
            if (order_ok[AIOrderType.ARD_AR_LOAD.value_])
                canLoad = BASE_LOAD_RANGE;
            else
                canLoad = -1;

            // CHECK CITY ATTACK
            if (order_ok[AIOrderType.ARD_ATTCITY.value_])
                canAttackCity = NS_BASE;
            else
                canAttackCity = -1;

            // CHECK BASE ATTACK
            if (order_ok[AIOrderType.ARD_ABASE.value_])
                canAttackBase = NS_BASE;
            else
                canAttackBase = -1;

            CLoc aiLoc = aiunit.getLoc();
            CUnit hostPtr = player_.getObjectById(aiunit.host_);
            // On a "TR" host heading for a delivery target more than one square from this unit,
            // stay aboard (ARD_TRANS, bestv 100) and consider only cities closer than the landing
            // square.
            if (hostPtr != null && hostPtr.utype_ == "TR")
            {
                AOrd hostOrd = storage_.locate_aorder(aiunit.host_);

                int strange = player_.mapUtil_.getLocRange(aiLoc, hostOrd.tord.trt.iloc);
                if (hostOrd.otype_ == AIOrderType.ARD_TR_TGT && strange > 1)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_TRANS;
                    bestv = 100;
                    canAttackCity = Math.Min(canAttackCity, strange - 1);
                }
            }

            for (int i = 0; i < player_.knownCitiesVec_.Count; i++)
            {
                CProducerUnit tPtr = player_.knownCitiesVec_[i];
                ACDat tda = cdat_.get(tPtr.gid_);

                CLoc tLoc = tPtr.getLoc();
                int dist = player_.mapUtil_.getLocRange(aiLoc, tLoc);

                // For own cities canAttackBase shrinks to the distance of the nearest one, which
                // the base-morph check below reads.
                if (tPtr.owner_ == player_.position_)
                {
                    if (dist < canAttackBase)
                    {
                        canAttackBase = dist;
                    }

                    // A city finishing a "TR" within 10 turns counts as a bottleneck; land units
                    // may then head there to load from up to 25 squares away, even with load
                    // switched off or no "TR" yet in existence.
                    bool bottleneck = tPtr.producing_ == "TR" && tPtr.turnsToCompletion_ < 10;
                    player_.elogger_.info("Unit Check for " + tPtr);

                    if (dist <= canRepair)
                    {
                        // Repair scores 200 - 2*dist plus a small random term; after a pick,
                        // loading is limited to distance 0 and city attacks must be within dist/3.
                        int tmp_bestV = 200 - 2 * dist + player_.random_.nextInt(2);
                        if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()))
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_REPAIR;
                            aord_ptr.tord.cgid_ = tPtr.gid_;
                            bestv = tmp_bestV;
                            canRepair = Math.Min(canRepair, dist + 1);
                            canLoad = 0;
                            canAttackCity = Math.Min(canAttackCity, dist / 3);
                        }
                    }
                    else if (player_.map_.next2Sea(tPtr.getLoc()) && (dist <= canLoad || (bottleneck && dist <= BASE_LOAD_RANGE)) && player_.countUnits("TR") != 0 | bottleneck)
                    {
                        // Load scores 35 - dist + random(5), plus 15 when units are already wanted
                        // there: 10 squares, random 2 and demand give 42.
                        int tmp_bestV = 35 - dist + player_.random_.nextInt(5);
                        if (tda.f.n_ar_load > 0) tmp_bestV = tmp_bestV + 15;
                        player_.elogger_.info(aiunit + " vcheck: " + Convert.ToString(tmp_bestV) + " > " + Convert.ToString(bestv) + " isp: " + Convert.ToString(player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()) + " for " + tPtr));
                        if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()))
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_AR_LOAD;
                            aord_ptr.tord.cgid_ = tPtr.gid_;
                            bestv = tmp_bestV;
                            canRepair = Math.Min(canRepair, dist * 3 + 1);
                            // A load pick narrows the load range to dist + 5, starting from 25
                            // when load was off (the bottleneck case).
                            canLoad = Math.Min(((canLoad >= 0) ? canLoad : BASE_LOAD_RANGE), dist + 5);
                            canAttackCity = Math.Min(canAttackCity, dist * 2);

                            player_.elogger_.info(aiunit + " ordered ARD_AR_LOAD into " + tPtr + " bestv: " + Convert.ToString(bestv));
                        }
                    }
                }
                else
                {
                    // Foreign or unowned cities within attack range score 200 - dist + random(2),
                    // scaled by ival[owner]/10 when owned, then lose 4 per other unit already
                    // ordered against them. Example: 12 squares, random 1 and ival 8 give 189*8/10
                    // = 151; two other attackers make it 143.
                    if (dist <= canAttackCity)
                    {
                        int tmp_bestV = 200 - dist + player_.random_.nextInt(2);
                        if (tPtr.owner_ != -1)
                            tmp_bestV = (tmp_bestV * player_.ival[tPtr.owner_]) / 10;

                        vecWalks++;
                        List<AOrd> cords = storage_.getOrderList(AIOrderType.ARD_ATTCITY);
                        for (int j = 0; j < cords.Count; j++)
                        {
                            vecTotals++;
                            AOrd cord = cords[j];
                            if (cord.gid_ != aiunit.gid_ && cord.otype_ == AIOrderType.ARD_ATTCITY && cord.tord.cgid_ == tPtr.gid_)
                            {
                                tmp_bestV = tmp_bestV - 4;
                            }
                        }
                        if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()))
                        {
                            player_.elogger_.info(aiunit + " ordered ARD_ATTCITY onto " + tPtr);
                            aord_ptr.otype_ = AIOrderType.ARD_ATTCITY;
                            aord_ptr.tord.cgid_ = tPtr.gid_;
                            aord_ptr.tord.loc.set(tPtr.getLoc());
                            bestv = tmp_bestV;
                            // After a city attack pick, later repair must be within this distance,
                            // loading is limited to distance 0 and attacks may reach 10 squares
                            // beyond it.
                            canRepair = Math.Min(canRepair, dist);
                            canLoad = 0;
                            canAttackCity = Math.Min(canAttackCity, dist + 10);
                        }
                    }
                }
            }

            // Enemy units use canAttackCity as their range (50 if city attacks are off). The score
            // is the tgt_val entry - dist + random(10), scaled by ival and halved once for each
            // other unit already attacking the same target.
            if (order_ok[AIOrderType.ARD_ATTUNIT.value_])
            {
                if (canAttackCity == -1) canAttackCity = NS_BASE;
                for (int i = 0; i < player_.spots_.Count; i++)
                {
                    CUnit eptr = player_.spots_[i];
                    if (eptr.entry_.isCity()) continue;

                    int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), eptr.getLoc());
                    if (dist > canAttackCity) continue;

                    int uValue = tgt_val[aiunit.utype_].valueOf(eptr.utype_);
                    int tmp_bestV = uValue - dist + player_.random_.nextInt(10);
                    if (eptr.owner_ != -1) tmp_bestV = (tmp_bestV * player_.ival[eptr.owner_]) / 10;

                    vecWalks++;
                    List<AOrd> tords = storage_.getOrderList(AIOrderType.ARD_ATTUNIT);
                    for (int j = 0; j < tords.Count; j++)
                    {
                        vecTotals++;
                        AOrd tord = tords[j];
                        // divide!
                        if (tord.gid_ != aiunit.gid_ && tord.tord.ugid_ == eptr.gid_ && tord.otype_ == AIOrderType.ARD_ATTUNIT)
                        {
                            tmp_bestV /= 2;
                        }
                    }

                    if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), eptr.getLoc(), aiunit.entry_.lsaCode()))
                    {
                        player_.elogger_.info(aiunit + " ordered ARD_ATTUNIT onto " + eptr);
                        aord_ptr.otype_ = AIOrderType.ARD_ATTUNIT;
                        aord_ptr.tord.loc.set(eptr.getLoc());
                        aord_ptr.tord.ugid_ = eptr.gid_;
                        bestv = tmp_bestV;
                        // Narrows the range to dist + 110 - uValue: an "IN" scoring an "IN" (80)
                        // at 6 squares limits later targets to 36 squares, and a "TR" target
                        // (2500) drives the range negative so no later target qualifies.
                        canAttackCity = Math.Min(canAttackCity, dist + 110 - uValue);
                    }
                }
            }

            // Morph to a base: only in the EAUNITS and EEUNITS sets, for an "IN" more than 6 or an
            // "AR" more than 15 squares from the nearest own city, when random(50) is not below
            // bestv and the unit stands on an "L" square. The player's "AB" units are then
            // measured too; if one is near enough the earlier pick stands.
            if ((player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS") && ((aiunit.utype_ == "IN" && canAttackBase > 6) || (aiunit.utype_ == "AR" && canAttackBase > 15)) && player_.random_.nextInt(NS_BASE) >= bestv && player_.map_.getMapLocation(aiunit.getLoc().x, aiunit.getLoc().y) == "L")
            {
                for (int a = 0; a < player_.units_.Count; a++)
                {
                    CUnit bptr = player_.units_[a];
                    if (bptr.utype_ != "AB") continue;
                    int dist = player_.mapUtil_.getLocRange(bptr.getLoc(), aiunit.getLoc());
                    if (dist < canAttackBase) canAttackBase = dist;
                }
                // Still far from every own city and "AB" unit: ARD_ABASE is set and the method
                // returns, skipping the transport, explore and coast checks.
                if ((aiunit.utype_ == "IN" && canAttackBase > 6) || (aiunit.utype_ == "AR" && canAttackBase > 15))
                { aord_ptr.otype_ = AIOrderType.ARD_ABASE; return; }
            }

            // On a "TR" host the unit stays aboard unless something scored at least 50; a load
            // pick is replaced as well.
            if (hostPtr != null && hostPtr.utype_ == "TR" && (bestv < NS_BASE || aord_ptr.otype_ == AIOrderType.ARD_AR_LOAD))
            {
                player_.elogger_.info(aiunit + " ordered ARD_TRANS onto " + hostPtr);
                aord_ptr.otype_ = AIOrderType.ARD_TRANS;
                bestv = 100;
            }

            // Deal with Bestv
            if (aord_ptr.otype_ == AIOrderType.ARD_RANDOM && order_ok[AIOrderType.ARD_EXPLORE.value_] && player_.random_.nextInt(50) >= bestv)
            {
                // Reached only when nothing was picked, so bestv is 0 and the random(50) >= bestv
                // test always passes.
                player_.elogger_.info(aiunit + " ordered ARD_EXPLORE due to random best " + Convert.ToString(bestv));
                aord_ptr.otype_ = AIOrderType.ARD_EXPLORE;
            }

            // Still without an order and with at least one "TR": look for a coastal square pair;
            // process_aorder walks the unit to i_loc, and a transport answering the request sails
            // to f_loc.
            if (aord_ptr.otype_ == AIOrderType.ARD_RANDOM && player_.countUnits("TR") > 0 && order_ok[AIOrderType.ARD_AR_COAST.value_])
            {
                KeyValuePair<CLoc, CLoc> locs = player_.findCoastForTransport(aiunit.getLoc(), aiunit.entry_.lsaCode());
                if (locs.Key != null)
                {
                    player_.elogger_.info(aiunit + " ordered ARD_AR_COAST");
                    aord_ptr.otype_ = AIOrderType.ARD_AR_COAST;
                    aord_ptr.tord.dual.i_loc.set(locs.Key);
                    aord_ptr.tord.dual.f_loc.set(locs.Value);
                }
            }
        }


        /// <summary>
        /// Scores orders for air units. tryRange is the total reach left: rmvr_ 2, mvs 8 and rmvs_
        /// 5 give 21. A spotted target counts only when it lies within reach and the further trip
        /// from it to its nearest home also fits.
        /// </summary>
        private void calc_air_ord(CUnit aiunit, AOrd aord_ptr)
        {
            /* Generic setup for AIR units */

            int tryRange = (aiunit.rmvr_ * aiunit.entry_.mvs()) + aiunit.rmvs_;
            aord_ptr.otype_ = AIOrderType.ARD_RANDOM;
            int bestv = 0;

            // CHECK FOR UNIT THAT CAN BE KILLED
            for (int i = 0; i < player_.spots_.Count; i++)
            {
                CUnit eptr = player_.spots_[i];
                int eRange = player_.mapUtil_.getLocRange(aiunit.getLoc(), eptr.getLoc());
                if (eRange >= tryRange) continue;

                CUnit homeUnit = get_home_loc(aiunit, eptr.getLoc(), true);
                if (homeUnit == null) continue;

                CLoc homeLoc = homeUnit.getLoc();
                if (eRange + player_.mapUtil_.getLocRange(eptr.getLoc(), homeLoc) > tryRange) continue;

                if (!eptr.entry_.isCity())
                {
                    if (order_ok[AIOrderType.ARD_ATTUNIT.value_])
                    {
                        // Unit targets score the tgt_val entry - distance + random(5), scaled by
                        // ival and halved per other attacker; air picks make no path check.
                        int tmp_bestV = tgt_val[aiunit.utype_].valueOf(eptr.utype_) - eRange + player_.random_.nextInt(5);
                        if (eptr.owner_ != -1)
                            tmp_bestV = (tmp_bestV * player_.ival[eptr.owner_]) / 10;

                        vecWalks++;
                        List<AOrd> tords = storage_.getOrderList(AIOrderType.ARD_ATTUNIT);
                        for (int j = 0; j < tords.Count; j++)
                        {
                            vecTotals++;
                            AOrd tord = tords[j];

                            if (tord.gid_ != aiunit.gid_ && tord.otype_ == AIOrderType.ARD_ATTUNIT && tord.tord.ugid_ == eptr.gid_)
                                tmp_bestV /= 2;
                        }

                        if (tmp_bestV > bestv)
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_ATTUNIT;
                            aord_ptr.tord.loc.set(eptr.getLoc());
                            aord_ptr.tord.ugid_ = eptr.gid_;
                            bestv = tmp_bestV;
                        }

                    }
                }
                else
                {
                    CProducerUnit cptr = (CProducerUnit)eptr;

                    if (order_ok[AIOrderType.ARD_ATTCITY.value_])
                    {
                        // City targets first need a positive bomb score, -65 + random(20) +
                        // agres/5 + value_of_bomb: bomb value 83, random 10 and agres 50 give 38.
                        // The row's "CI" entry is then added and the distance taken off before
                        // halving and ival scaling.
                        int tmp_bestV = -65 + player_.random_.nextInt(20) + player_.agres / 5 + value_of_bomb(aiunit.utype_, aiunit.entry_.bombEff(), cptr);
                        if (tmp_bestV > 0)
                        {
                            tmp_bestV += tgt_val[aiunit.utype_].valueOf("CI") - eRange;

                            vecWalks++;
                            List<AOrd> cords = storage_.getOrderList(AIOrderType.ARD_ATTCITY);
                            for (int j = 0; j < cords.Count; j++)
                            {
                                vecTotals++;
                                AOrd cord = cords[j];
                                if (cord.gid_ != aiunit.gid_ && cord.otype_ == AIOrderType.ARD_ATTCITY && cord.tord.cgid_ == cptr.gid_)
                                {
                                    tmp_bestV /= 2;
                                }
                            }
                            if (cptr.owner_ != -1) tmp_bestV = (tmp_bestV * player_.ival[cptr.owner_]) / 10;
                            if (tmp_bestV > bestv)
                            {
                                aord_ptr.otype_ = AIOrderType.ARD_ATTCITY;
                                aord_ptr.tord.cgid_ = cptr.gid_;
                                bestv = tmp_bestV;
                            }
                        }
                    }
                    else if (order_ok[AIOrderType.ARD_MOVELOC.value_])
                    {
                        // With city attacks off, a spotted city becomes a move target scoring 5 -
                        // dist/4 + random(2), or 0 when another unit already moves to that square.
                        int tmp_bestV = 5 - eRange / 4 + player_.random_.nextInt(2);
                        vecWalks++;
                        List<AOrd> tords = storage_.getOrderList(AIOrderType.ARD_MOVELOC);
                        for (int j = 0; j < tords.Count; j++)
                        {
                            vecTotals++;
                            AOrd tord = tords[j];
                            if (tord.gid_ != aiunit.gid_ && tord.otype_ == AIOrderType.ARD_MOVELOC && tord.tord.loc.areEqual(cptr.getLoc()))
                            {
                                tmp_bestV = 0;
                                break;
                            }
                        }
                        if (tmp_bestV > bestv)
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                            aord_ptr.tord.loc.set(cptr.getLoc());
                            bestv = tmp_bestV;
                        }
                    }
                }
            }

            // Exploration wins with a chance that falls as bestv rises; a found square sets bestv
            // to 40 minus its distance.
            if (order_ok[AIOrderType.ARD_EXPLORE.value_] && player_.random_.nextInt(NS_BASE) >= bestv)
            {
                CLoc tempLoc = player_.find_explore_loc(aiunit, tryRange);
                if (tempLoc != null)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_EXPLORE;
                    aord_ptr.tord.loc.set(tempLoc);
                    bestv = 40 - player_.mapUtil_.getLocRange(aiunit.getLoc(), tempLoc);
                }
            }

            // Nothing scored: away from an "AC" host, look for a new base, then patrol in one case
            // of five or whenever the order is still ARD_RANDOM, unless the base found is an "AC"
            // unit. A unit on an "AC" host goes straight to patrol.
            if (bestv == 0)
            {
                CUnit host = player_.getObjectById(aiunit.host_);
                if (host == null || host.utype_ != "AC")
                {
                    find_newbase(aiunit, aord_ptr, tryRange);
                    CUnit targetUnit = player_.getObjectById(aord_ptr.tord.ugid_);
                    if (!(aord_ptr.otype_ == AIOrderType.ARD_MOVEUNI && targetUnit != null && targetUnit.utype_ == "AC"))
                    {
                        // minimize effect of bombers-carrier loops
                        if (player_.random_.nextInt(5) == 0 || aord_ptr.otype_ == AIOrderType.ARD_RANDOM)
                            find_patrol_air(aiunit, aord_ptr, tryRange);
                    }
                }
                else
                {
                    find_patrol_air(aiunit, aord_ptr, tryRange);
                }
            }

            return;
        }

        /// <summary>
        /// Scores bombing a city; unowned cities, and attackers other than "BO" and (in EAUNITS or
        /// EEUNITS) "FI", score 0. av starts from the city's t_bomb figure times efficiency_
        /// percent, capped at initProduce of what it builds, and is 0 when it builds "CNUT".
        /// </summary>
        private int value_of_bomb(string att_type, int bombeff, CProducerUnit sc)
        {
            int av = 0;
            int dv = 0;

            if (sc.owner_ == -1) return 0; // CANT BOMB FOR UNOWNED CITY

            ACDat create_data = cdat_.get(sc.gid_);
            if (sc.producing_ == "CNUT")
            {
                av = 0;
            }
            else
            {
                av = create_data.e.t_bomb * sc.efficiency_ / 100;
                av = Math.Min(av, sc.entry_.initProduce(sc.producing_));
            }

            // A "BO" also counts the production time of "CNUT" weighted by efficiency_ and
            // bombEff, never below 0.
            if (att_type == "BO")
                av += Math.Max(0, (player_.prod_.prod_time(sc, "CNUT", false) * (sc.efficiency_ * bombeff)) / 100);


            // ADD ENEMY DEFENSE
            KeyValuePair<int, int> ev = player_.getEnemyValueInCity(sc.getLoc());
            // The enemy value in the city adds to av, which is then divided by one plus the number
            // of units there. For example, a BO with av 150 against two units worth 100 gives
            // 250/3 = 83, times 50 = 4150, and then 4150*100/(4150+600) = 87.
            av += ev.Value;
            int dvorg = 1 + ev.Key;

            // Example for "FI": av 60 against one defender gives 66*(60/2) = 1980, and
            // 1980*100/(1980+396) = 83.
            if (att_type == "BO")
            {
                dv = 600;
                av = NS_BASE * (av / dvorg);
            }
            else if ((player_.query_.unitSetKey() == "EAUNITS" || player_.query_.unitSetKey() == "EEUNITS") && att_type == "FI")
            {
                dv = 396;
                av = 66 * (av / dvorg);
            }
            else
            {
                player_.elogger_.info("value_of_bomb: " + att_type + " on " + sc + " is ZERO");
                return 0;
            }

            // dv is 600 or 396 here, so the divisor stays positive while av is not negative.
            int temp = (av * 100) / (av + dv);

            player_.elogger_.info("value_of_bomb: " + att_type + " on " + sc + " is " + Convert.ToString(temp) + " [ av: " + Convert.ToString(av) + " dv: " + Convert.ToString(dv) + "]");

            return temp;
        }

        /// <summary>
        /// Scores orders for sea units other than "TR". Steps run in order (submerge, attack,
        /// explore, home base or enemy port, surfacing) and each later pick must beat bestv.
        /// </summary>
        private void calc_sea_ord(CUnit aiunit, AOrd aord_ptr)
        {
            aord_ptr.otype_ = AIOrderType.ARD_RANDOM;
            int bestv = 0, canRepair = 0, repRange = 0;

            // With submerging on, an undamaged "SU" not aboard anything submerges at once; a
            // damaged one gets repair switched back on.
            if (player_.checkSubmerge_ && aiunit.entry_.utype() == "SU" && aiunit.host_ == 0)
            {
                if (aiunit.dmg_ == 0)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_SUBMERGE;
                    return;
                }
                // Order to repair
                order_ok[AIOrderType.ARD_REPAIR.value_] = true;
            }

            if (order_ok[AIOrderType.ARD_REPAIR.value_] && aiunit.dmg_ > 0)
            {
                // Heavy damage is at least half of maxHits rounded up: maxHits 8 gives 4 (9/2).
                // Such a unit repairs at up to 200 squares and may neither attack nor explore.
                if (aiunit.dmg_ >= ((aiunit.entry_.maxHits() + 1) / 2))
                {
                    canRepair = 200;
                    order_ok[AIOrderType.ARD_ATTUNIT.value_] = false;
                    order_ok[AIOrderType.ARD_EXPLORE.value_] = false;
                    repRange = 200;
                }
                else
                {
                    canRepair = 50;
                    repRange = 50;
                }
            }
            else
            {
                canRepair = 0;
                repRange = -1;
            }

            // CHECK ATTACK BESTV
            int canAttackUnit = (order_ok[AIOrderType.ARD_ATTUNIT.value_] ? 500 : -1);
            // The attack range starts at 500 and shrinks to dist + 105 - uValue after each pick. A
            // target qualifies by path, or when it is adjacent and the unit can bombard from the
            // sea.
            if (order_ok[AIOrderType.ARD_ATTUNIT.value_])
            {
                for (int i = 0; i < player_.spots_.Count; i++)
                {
                    CUnit eptr = player_.spots_[i];
                    if (eptr.entry_.isCity()) continue;

                    int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), eptr.getLoc());
                    if (dist > canAttackUnit) continue;

                    int uValue = tgt_val[aiunit.utype_].valueOf(eptr.utype_);
                    int tmp_bestV = uValue - dist + player_.random_.nextInt(10);
                    if (eptr.owner_ != -1) tmp_bestV = (tmp_bestV * player_.ival[eptr.owner_]) / 10;

                    vecWalks++;
                    List<AOrd> tords = storage_.getOrderList(AIOrderType.ARD_ATTUNIT);
                    for (int j = 0; j < tords.Count; j++)
                    {
                        vecTotals++;
                        AOrd tord = tords[j];
                        // divide!
                        if (tord.gid_ != aiunit.gid_ && tord.tord.ugid_ == eptr.gid_ && tord.otype_ == AIOrderType.ARD_ATTUNIT)
                        {
                            tmp_bestV /= 2;
                        }
                    }

                    if (tmp_bestV > bestv && (player_.cheat_.is_path(player_.position_, aiunit.getLoc(), eptr.getLoc(), aiunit.entry_.lsaCode()) || player_.mapUtil_.getLocRange(aiunit.getLoc(), eptr.getLoc()) == 1 && aiunit.entry_.canSeaBombardAttack()))
                    {
                        aord_ptr.otype_ = AIOrderType.ARD_ATTUNIT;
                        aord_ptr.tord.loc.set(eptr.getLoc());
                        aord_ptr.tord.ugid_ = eptr.gid_;
                        bestv = tmp_bestV;
                        canAttackUnit = Math.Min(canAttackUnit, dist + 105 - uValue);
                    }
                }
            }

            int explorerand = player_.random_.nextInt(50);
            player_.elogger_.info("Sea Unit: " + aiunit + " explore check: " + Convert.ToString(order_ok[AIOrderType.ARD_EXPLORE.value_]) + " && (r: " + Convert.ToString(explorerand) + " >= " + Convert.ToString(bestv) + ")");
            // Explore when random(50) is at least bestv; the pick sets bestv to 51 minus the
            // distance, so 11 squares give 40.
            if (order_ok[AIOrderType.ARD_EXPLORE.value_] && explorerand >= bestv)
            {
                CLoc tempLoc = player_.find_explore_loc(aiunit, SEA_EXPLORE_RANGE);
                if (tempLoc != null)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_EXPLORE;
                    aord_ptr.tord.loc.set(tempLoc);
                    bestv = 51 - player_.mapUtil_.getLocRange(aiunit.getLoc(), tempLoc);
                }
            }

            /* check for home base */
            if (canRepair > 0 || bestv < BASE_LOAD_RANGE)
            {
                // Runs when repairing or when nothing has scored 25 or more.
                for (int i = 0; i < player_.knownCitiesVec_.Count; i++)
                {
                    CProducerUnit tPtr = player_.knownCitiesVec_[i];

                    if (tPtr.owner_ == player_.position_)
                    {
                        // Own cities matter only for repair, and repRange is -1 without it.
                        if (repRange <= 0) continue;

                        int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), tPtr.getLoc());
                        if (dist <= repRange)
                        {
                            int tmp_bestV = canRepair - dist + player_.random_.nextInt(2);
                            if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()))
                            {
                                aord_ptr.otype_ = AIOrderType.ARD_REPAIR;
                                aord_ptr.tord.cgid_ = tPtr.gid_;
                                bestv = tmp_bestV;
                                repRange = Math.Min(repRange, dist + 1);
                            }
                        }
                    }
                    else if (order_ok[AIOrderType.ARD_MOVELOC.value_] && tPtr.owner_ != -1 && player_.map_.next2Sea(tPtr.getLoc()))
                    {
                        int dist = player_.mapUtil_.getLocRange(aiunit.getLoc(), tPtr.getLoc());

                        // Foreign coastal cities as move targets: (25 - dist/4 + random(5)) * ival
                        // / 10; 40 squares, random 2 and ival 10 give 17.
                        int tmp_bestV = (BASE_LOAD_RANGE - dist / 4 + player_.random_.nextInt(5)) * player_.ival[tPtr.owner_] / 10;
                        if (tmp_bestV > bestv && player_.cheat_.is_path(player_.position_, aiunit.getLoc(), tPtr.getLoc(), aiunit.entry_.lsaCode()))
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                            aord_ptr.tord.loc.set(tPtr.getLoc());
                            aord_ptr.tord.cgid_ = tPtr.gid_;
                            bestv = tmp_bestV;
                        }
                    }
                }
            }

            // Attempt to hide the sub
            if (player_.checkSubmerge_ && aiunit.entry_.utype() == "SS" && aord_ptr.otype_ == AIOrderType.ARD_REPAIR)
            {
                // A repair order for an "SS" with submerging on becomes ARD_SURFACE when its city
                // cannot be found or lies fewer than 3 squares away.
                CProducerUnit city = player_.getCity(aord_ptr.tord.cgid_);
                if (city == null || player_.mapUtil_.getLocRange(aiunit.getLoc(), city.getLoc()) < 3)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_SURFACE;
                }
            }

            return;
        }

        private CUnit get_home_loc(CUnit aiunit, CLoc tloc, bool mflag)
        {
            /* Tries to find the closest friendly city with a path to it, or a unit able to carry
               this one; returns null if none can be found */

            CUnit ccache = null;
            // Cities and carriers compete on the same dist, so a carrier replaces a city only when
            // strictly nearer; cities need a path from tloc, carriers do not.
            int d, dist = int.MaxValue;


            /* search cities first */
            for (int i = 0; i < player_.cities_.Count; i++)
            {
                CProducerUnit cptr = player_.cities_[i];

                CLoc cptrLoc = cptr.getLoc();
                d = player_.mapUtil_.getLocRange(cptrLoc, tloc);
                if (d < dist && player_.cheat_.is_path(player_.position_, tloc, cptrLoc, aiunit.entry_.lsaCode()))
                {
                    ccache = cptr;
                    dist = d;
                    // A city on tloc itself ends the search at once.
                    if (dist == 0) return cptr;
                }
            }

            /* Look for A/C/A&T to restore */
            for (int x = 0; x < player_.units_.Count; x++)
            {
                CUnit cptr = player_.units_[x];

                // Carriers that are themselves aboard something, or cannot carry this unit's type,
                // are skipped.
                if (cptr.host_ != 0) continue;
                if (!cptr.entry_.canTransport(aiunit.utype_)) continue;

                d = player_.mapUtil_.getLocRange(cptr.getLoc(), tloc);
                // With mflag, a moving carrier farther away than its remaining moves gets a
                // penalty: d 13 with the unit's mvs 4 becomes 13 + 12 = 25.
                if (cptr.entry_.mvs() != 0 && d > cptr.rmvs_)
                {
                    if (mflag) d += (d / aiunit.entry_.mvs()) * aiunit.entry_.mvs();
                }

                if (d < dist)
                {
                    ccache = cptr;
                    dist = d;
                }
            }

            return ccache;
        }

        /// <summary>
        /// Picks a new base for an air unit by weighted random draw over own cities within mx_range
        /// (when MOVELOC is allowed) and then "AC" or "AB" units within range (when MOVEUNI is
        /// allowed), at most NS_BASE (50) candidates. bvec holds their squares and ptab.table their
        /// weights at the same index.
        /// </summary>
        private void find_newbase(CUnit aiunit, AOrd aord_ptr, int mx_range)
        {
            bool tableFull = false;
            CProbTbl ptab = new CProbTbl(NS_BASE, player_.random_);
            List<CLoc> bvec = new List<CLoc>();

            // localv is the distance to the nearest spotted non-city unit, or 1000 when none is
            // seen.
            int localv = 1000;
            for (int i = 0; i < player_.spots_.Count; i++)
            {
                CUnit eptr = player_.spots_[i];
                if (eptr.entry_.isCity()) continue;
                localv = Math.Min(localv, player_.mapUtil_.getLocRange(aiunit.getLoc(), eptr.getLoc()));
            }

            if (order_ok[AIOrderType.ARD_MOVELOC.value_])
            {
                for (int i = 0; i < player_.cities_.Count; i++)
                {
                    CProducerUnit cptr = player_.cities_[i];
                    int val = player_.mapUtil_.getLocRange(aiunit.getLoc(), cptr.getLoc());
                    if (val <= mx_range)
                    {
                        bvec.Add(cptr.getLoc());
                        if (localv < 1000)
                        {
                            int localv2 = 1000;
                            for (int j = 0; j < player_.spots_.Count; j++)
                            {
                                CUnit eptr = player_.spots_[j];
                                if (eptr.entry_.isCity()) continue;
                                localv2 = Math.Min(localv2, player_.mapUtil_.getLocRange(cptr.getLoc(), eptr.getLoc()));
                            }

                            // With enemies seen, a candidate's weight is 4 + max(-3, localv -
                            // localv2), localv2 being the candidate's own enemy distance: unit 3
                            // away and city 1 away give 6, city 9 away gives 1. Without enemies
                            // the weight is the distance itself, so farther cities weigh more.
                            val = 4 + Math.Max(-3, localv - localv2);
                        }
                        ptab.table[bvec.Count - 1] = val;
                        if (bvec.Count >= NS_BASE)
                        {
                            tableFull = true;
                            break;
                        }
                    }
                }
            }

            if (!tableFull)
            {
                if (order_ok[AIOrderType.ARD_MOVEUNI.value_])
                {
                    for (int i = 0; i < player_.units_.Count; i++)
                    {
                        CUnit cptr = player_.units_[i];
                        if (cptr.utype_ == "AC" || cptr.utype_ == "AB")
                        {
                            int val = player_.mapUtil_.getLocRange(cptr.getLoc(), aiunit.getLoc());
                            if (val > mx_range) continue;

                            // Carriers of limited capacity that are at least half full are
                            // skipped: a load of 2 out of 4 is out.
                            if (cptr.entry_.capacity() != int.MaxValue && player_.getLoad(cptr) * 2 >= cptr.realCapacity())
                                continue;
                            if (cptr.utype_ == "AC")
                            {
                                if ((val - 2 * aiunit.rmvr_) > mx_range) continue;
                                bvec.Add(cptr.getLoc());
                                // An "AC" weighs 25 plus its distance.
                                ptab.table[bvec.Count - 1] = BASE_LOAD_RANGE + val;
                            }
                            else
                            {
                                if (localv < 1000)
                                {
                                    int localv2 = 1000;
                                    for (int j = 0; j < player_.spots_.Count; j++)
                                    {
                                        CUnit eptr = player_.spots_[j];
                                        if (eptr.entry_.isCity()) continue;
                                        localv2 = Math.Min(localv2, player_.mapUtil_.getLocRange(cptr.getLoc(), eptr.getLoc()));
                                    }

                                    val = 4 + Math.Max(-3, localv - localv2);
                                }

                                bvec.Add(cptr.getLoc());
                                ptab.table[bvec.Count - 1] = val;
                            }

                            if (bvec.Count >= NS_BASE)
                            {
                                tableFull = true;
                                break;
                            }
                        }
                    }
                }
            }

            // Only the filled entries count; when recalc_ptab yields a positive total, rand_tab
            // picks an index. The square is resolved through getHostAtLoc: a city gives MOVELOC,
            // any other unit MOVEUNI.
            ptab.n = bvec.Count;
            ptab.recalc_ptab();
            if (ptab.tot > 0)
            {
                int indx = ptab.rand_tab();
                CUnit unit = player_.getHostAtLoc(bvec[indx], "L", 0);
                if (unit != null && unit.entry_.isCity())
                {
                    if (order_ok[AIOrderType.ARD_MOVELOC.value_])
                    {
                        aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                        aord_ptr.tord.loc.set(bvec[indx]);
                        aord_ptr.tord.cgid_ = unit.gid_;
                    }
                }
                else if (unit != null)
                {
                    aord_ptr.otype_ = AIOrderType.ARD_MOVEUNI;
                    aord_ptr.tord.ugid_ = unit.gid_;
                }
            }
        }

        /// <summary>
        /// Chooses a patrol square for an air unit among edge squares at distance drange, weighted
        /// toward nearby enemies and away from other patrol targets.
        /// </summary>
        private void find_patrol_air(CUnit aiunit, AOrd aord_ptr, int mx_range)
        {
            if (!order_ok[AIOrderType.ARD_PATROL.value_]) return;
            // rng is half the unit's full reach (mvr times mvs); 0 means no patrol.
            int rng = aiunit.entry_.mvr() * aiunit.entry_.mvs() / 2;
            if (rng == 0) return;

            CUnit homeUnit = get_home_loc(aiunit, aiunit.getLoc(), true);
            if (homeUnit == null) return;
            CLoc homeLoc = homeUnit.getLoc();
            // Half of what mx_range leaves after the trip home, less rmvr_ when home is an "AC",
            // capped at rng: mx_range 21 with home 5 away gives 8.
            int drange = (mx_range - player_.mapUtil_.getLocRange(aiunit.getLoc(), homeLoc)) / 2;
            if (homeUnit.utype_ == "AC")
            {
                drange -= aiunit.rmvr_;
            }
            drange = Math.Min(drange, rng);
            List<CLoc> locs2check = player_.map_.getEdgeLocsToCheck(aiunit.getLoc(), drange);
            if (locs2check.Count == 0) return;
            CProbTbl ptab = new CProbTbl(locs2check.Count, player_.random_);

            // Every fourth edge square is scored, starting at a random offset from nextInt(4), so
            // 40 squares give 10 scored entries.
            int jumpInc = Math.Min(locs2check.Count - 1, player_.random_.nextInt(4));
            for (int i = jumpInc; i < locs2check.Count; i += 4)
            {
                int localValue = 1000;
                for (int j = 0; j < player_.spots_.Count; j++)
                {
                    CUnit eptr = player_.spots_[j];
                    if (eptr.entry_.isCity()) continue;
                    localValue = Math.Min(localValue, player_.mapUtil_.getLocRange(locs2check[i], eptr.getLoc()));
                }
                // Weight is 25 minus the nearest enemy distance, at least 5: an enemy 8 away gives
                // 17. It is then capped by the distance to every existing patrol target, so a
                // square already targeted gets 0 and is left out.
                localValue = Math.Max(5, BASE_LOAD_RANGE - localValue);

                vecWalks++;
                List<AOrd> porders = storage_.getOrderList(AIOrderType.ARD_PATROL);
                for (int j = 0; j < porders.Count; j++)
                {
                    vecTotals++;
                    AOrd pord = porders[j];
                    if (pord.otype_ == AIOrderType.ARD_PATROL)
                    {
                        localValue = Math.Min(localValue, player_.mapUtil_.getLocRange(locs2check[i], pord.tord.loc));
                    }
                }

                if (localValue > 0)
                {
                    ptab.table[i] = localValue;
                }
            }
            ptab.recalc_ptab();
            if (ptab.tot > 0)
            {
                int indx = ptab.rand_tab();
                aord_ptr.otype_ = AIOrderType.ARD_PATROL;
                aord_ptr.tord.loc.set(locs2check[indx]);
            }
            return;
        }

        /// <summary>
        /// Chooses a city not owned by this player for a transport to deliver to, plus a landing
        /// square beside it. The score is 300 - distance, halved for an inland city and by the
        /// rules below, scaled by ival, plus random(4); the best positive score wins.
        /// </summary>
        private TrTgt find_trans_tgt(CUnit aiunit)
        {
            CProducerUnit bestCity = null;

            if (player_.knownCitiesVec_.Count == 0) return null;

            int bestv = 0;
            for (int i = 0; i < player_.knownCitiesVec_.Count; i++)
            {
                CProducerUnit tPtr = player_.knownCitiesVec_[i];

                /* Don't send to our cities */
                if (tPtr.owner_ == player_.position_) continue;

                int localv = 300 - player_.mapUtil_.getLocRange(aiunit.getLoc(), tPtr.getLoc());
                if (!player_.map_.next2Sea(tPtr.getLoc())) localv = localv / 2;

                bool first = true;

                vecWalks++;
                List<AOrd> tgtOrds = storage_.getOrderList(AIOrderType.ARD_TR_TGT);
                for (int j = 0; j < tgtOrds.Count; j++)
                {
                    vecTotals++;
                    AOrd trSearch = tgtOrds[j];
                    // Other transports' delivery targets: the same city halves the score and, if
                    // no same-land-mass match came first, halves it again and ends the scan; only
                    // the first different city on the same land mass halves it. Example: 260 with
                    // another transport on the same city gives 65.
                    if (trSearch.gid_ == aiunit.gid_) continue;

                    if (trSearch.otype_ == AIOrderType.ARD_TR_TGT)
                    {
                        if (trSearch.tord.trt.tcgid_ == tPtr.gid_)
                        {
                            localv /= 2;
                            if (first) localv /= 2;
                            break;
                        }
                        else if (first)
                        {
                            int thisContiID = player_.cheat_.getLandMassId(player_.position_, tPtr.getLoc());
                            CProducerUnit otherC = (CProducerUnit)player_.getObjectById(trSearch.tord.trt.tcgid_);

                            int altContiID = player_.cheat_.getLandMassId(player_.position_, otherC.getLoc());
                            if (thisContiID == altContiID)
                            {
                                localv /= 2;
                                first = false;
                            }
                        }
                    }
                }

                // ival[owner]/10 scales the score: ival 10 keeps it, 5 halves it.
                if (tPtr.owner_ != -1) localv = (localv * player_.ival[tPtr.owner_]) / 10;

                localv = localv + player_.random_.nextInt(4);
                if (localv > bestv)
                {
                    bestv = localv;
                    bestCity = tPtr;
                }
            }

            // No city scored; a chosen city without a reachable landing square also yields null
            // below.
            if (bestv == 0 || bestCity == null) return null;

            CLoc invLoc = find_inv_loc(aiunit, bestCity.gid_);
            if (invLoc == null) return null;

            TrTgt trt = new TrTgt();
            trt.tcgid_ = bestCity.gid_;
            trt.iloc.set(invLoc);

            return trt;
        }

        /// <summary>
        /// Searches rings 0 to MX_SEARCH around the target city for a land square (not "S" or "A")
        /// next to sea from one of whose adjacent sea squares the unit has a path, scoring 500 -
        /// distance + random(2). The first ring with any hit returns its best square, so closeness
        /// to the city outranks closeness to the unit.
        /// </summary>
        private CLoc find_inv_loc(CUnit aiunit, uint tcgid)
        {
            CLoc iloc = null;
            int mbest = 0;

            CProducerUnit tPtr = (CProducerUnit)player_.getObjectById(tcgid);

            /* prevent infinite looping */
            for (int i = 0; i <= MX_SEARCH; ++i)
            {
                List<CLoc> ls = player_.map_.getLocsToCheck(tPtr.getLoc(), i, true);
                int ls_size = ls.Count;
                while ((ls_size--) > 0)
                {
                    CLoc teloc = ls[ls_size];
                    string land = player_.map_.getMapLocation(teloc.x, teloc.y);
                    if (land == "S" || land == "A" || !player_.map_.next2Sea(teloc)) continue;
                    List<CLoc> ls2 = player_.map_.getAdjacentSeaLocs(teloc);

                    for (int j = 0; j < ls2.Count; j++)
                    {
                        CLoc veloc = ls2[j];

                        // One reachable adjacent sea square is enough; break skips the rest.
                        if (player_.cheat_.is_path(player_.position_, aiunit.getLoc(), veloc, aiunit.entry_.lsaCode()))
                        {
                            int localv = 500 - player_.mapUtil_.getLocRange(aiunit.getLoc(), teloc) + player_.random_.nextInt(2);
                            if (localv > mbest)
                            {
                                mbest = localv;
                                iloc = teloc;
                            }
                            break;
                        }
                    }
                }
                if (mbest > 0) return iloc;
            }

            return null;
        }

        /// <summary>
        /// Turns the unit's project into an order. Returns false, leaving aord_ptr as it was, when
        /// the unit has no project or the project yields nothing for it.
        /// </summary>
        private bool proj_ord(CUnit aiunit, AOrd aord_ptr)
        {
            if (aord_ptr.pidx == AProj.NO_PROJ) return false;
            AProj aproj = player_.aproj_.getProj(aord_ptr.pidx);
            CLoc aiUnitLoc = aiunit.getLoc();

            switch (aproj.type)
            {
                case AProj.P_CAPTURE:
                case AProj.P_INVADE:
                    CProducerUnit mp_cptr = player_.getAllKnownCityById(aproj.tnum);
                    CLoc mp_tcptrLoc = mp_cptr.getLoc();
                    // A unit able to capture cities attacks the target when a path exists; any
                    // other unit gets a TR_TGT order with a landing square beside the target.
                    if (aiunit.entry_.canCityCapture())
                    {
                        if (player_.cheat_.is_path(player_.position_, aiUnitLoc, mp_tcptrLoc, aiunit.entry_.lsaCode()))
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_ATTCITY;
                            aord_ptr.tord.cgid_ = aproj.tnum;
                            return true;
                        }
                    }
                    else
                    {
                        CLoc teloc = find_inv_loc(aiunit, aproj.tnum);
                        if (teloc != null)
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_TR_TGT;
                            aord_ptr.tord.trt.tcgid_ = aproj.tnum;
                            aord_ptr.tord.trt.iloc.set(teloc);
                            return true;
                        }
                    }
                    break;
                case AProj.P_PROTECT:
                case AProj.P_PROTUNI:
                    // An aircraft in a protect or protect-unit project flies back to the home
                    // nearest the project square once it is more than half its remaining reach
                    // from that home.
                    if (aiunit.entry_.lsaCode() == "A")
                    {
                        CLoc uLoc = aiunit.getLoc();
                        CUnit homeUnit = get_home_loc(aiunit, aproj.tloc, false);
                        CLoc homeLoc = (homeUnit == null) ? null : homeUnit.getLoc();
                        if (homeLoc != null)
                        {
                            int val = player_.mapUtil_.getLocRange(homeLoc, uLoc);
                            // Example: rmvr_ 1, mvs 10 and rmvs_ 6 give llimit 16; a home 9 away
                            // exceeds 8, so the unit flies home.
                            int llimit = (aiunit.rmvr_ * aiunit.entry_.mvs() + aiunit.rmvs_);
                            if (val > (llimit / 2))
                            {
                                aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                                aord_ptr.tord.loc.set(homeLoc);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        // Non-air units: a "TR" delivers to the project's city, others head for
                        // the project square when more than 4 away.
                        if (aiunit.utype_ == "TR")
                        {
                            CLoc teloc = find_inv_loc(aiunit, aproj.tnum);
                            if (teloc == null) return false;

                            aord_ptr.otype_ = AIOrderType.ARD_TR_TGT;
                            aord_ptr.tord.trt.tcgid_ = aproj.tnum;
                            aord_ptr.tord.trt.iloc.set(teloc);
                            return true;
                        }
                        else if (player_.mapUtil_.getLocRange(aiUnitLoc, aproj.tloc) > 4)
                        {
                            aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                            aord_ptr.tord.loc.set(aproj.tloc);
                            return true;
                        }
                    }
                    break;
                case AProj.P_KILLUNI:
                    // A kill-unit project always yields a move to the project square, even when
                    // the unit is already there.
                    aord_ptr.otype_ = AIOrderType.ARD_MOVELOC;
                    aord_ptr.tord.loc.set(aproj.tloc);
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Per-unit entry point. calc_neword settles the order, then process_aorder runs while it
        /// returns true; when a pass leaves the order at ARD_NONE a new one is computed and the
        /// loop goes on. loopCheck_ bounds the passes, and ejectFlyover runs when the bound was
        /// hit.
        /// </summary>
        public void do_aorder(CUnit aiunit)
        {
            calc_neword(aiunit);

            loopCheck_.reset();
            while (loopCheck_.loopCheck() && process_aorder(aiunit))
            {
                // A true result with an order still set means the unit keeps following it; only a
                // cleared order is recomputed.
                AOrd aptr = storage_.locate_aorder(aiunit.gid_).copy();
                if (aptr.otype_ != AIOrderType.ARD_NONE)
                    continue;

                recalc_neword(aiunit, aptr);
            }

            if (loopCheck_.wasExceeded())
            {
                player_.ejectFlyover();
            }
        }

        private void calc_neword(CUnit aiunit)
        {
            AOrd aord_ptr = storage_.locate_aorder(aiunit.gid_).copy();

            // A pending disband is never reconsidered.
            if (aord_ptr.otype_ == AIOrderType.ARD_DISBAND) return;

            CLoc aiLoc = aiunit.getLoc();
            // The reset runs only when the unit or its square differ from the last reset; the
            // first test short-circuits, so last_loc_calced is never null when areEqual runs.
            if (!(last_unit_calced == aiunit.gid_ && last_loc_calced != null) || !last_loc_calced.areEqual(aiLoc))
            {
                player_.aproj_.check_uproj(aiunit, aord_ptr);
                // A project change clears the stored order, so the decision below reads it anew.
                aord_ptr = storage_.locate_aorder(aiunit.gid_).copy();

                resetOrderOk();
                // Without any "TR", load and coast orders cannot be served and are switched off.
                if (player_.countUnits("TR") == 0)
                {
                    order_ok[AIOrderType.ARD_AR_LOAD.value_] = false;
                    order_ok[AIOrderType.ARD_AR_COAST.value_] = false;
                }

                if (!player_.gameRules_.useExploration_)
                {
                    order_ok[AIOrderType.ARD_EXPLORE.value_] = false;
                    order_ok[AIOrderType.ARD_PATROL.value_] = false;
                }

                last_unit_calced = aiunit.gid_;
                last_loc_calced = aiLoc;
            }

            // The current order is kept in nine of ten cases when it is a real order, still
            // allowed, and the unit is not aboard a non-city host; keeping it switches its type
            // off for later picks. Otherwise it is cleared and recomputed.
            CUnit aiOptr = player_.getUnitById(aiunit.host_, false);
            if (aord_ptr.otype_ != AIOrderType.ARD_RANDOM &&
                aord_ptr.otype_ != AIOrderType.ARD_NONE &&
                (aiOptr == null || aiOptr.entry_.isCity()) &&
                order_ok[aord_ptr.otype_.value_] &&
                player_.random_.nextInt(10) != 0)
            {
                order_ok[aord_ptr.otype_.value_] = false;
            }
            else
            {
                clr_aorder_l(aiunit);
                recalc_neword(aiunit, aord_ptr);
            }
        }

        private void recalc_neword(CUnit aiunit, AOrd aord_ptr)
        {
            if (aiunit.utype_ == "TR") player_.elogger_.info("recalc_neword for " + aiunit.name_);

            bool pord = proj_ord(aiunit, aord_ptr);
            if (aiunit.utype_ == "TR") player_.elogger_.info("Got Aord: " + Convert.ToString(pord) + " [" + Convert.ToString(aord_ptr.pidx) + "]");
            // The project order stands only outside the EBUNITS and ESUNITS sets, when the unit
            // has a project, proj_ord succeeded and the resulting type is still allowed; otherwise
            // the scorer for the unit's lsaCode overwrites aord_ptr.
            if (!(player_.query_.unitSetKey() != "EBUNITS" && player_.query_.unitSetKey() != "ESUNITS" && aord_ptr.pidx != AProj.NO_PROJ && pord) || !order_ok[aord_ptr.otype_.value_])
            {
                if (aiunit.entry_.lsaCode() == "L")
                {
                    /* Land unit attempt to lsa code the units found within reach */
                    calc_land_ord(aiunit, aord_ptr);
                }
                else if (aiunit.entry_.lsaCode() == "A")
                {
                    /* Air unit */
                    calc_air_ord(aiunit, aord_ptr);
                }
                else
                {
                    /* SEA unit */
                    if (aiunit.utype_ == "TR") calc_trans_ord(aiunit, aord_ptr);
                    else calc_sea_ord(aiunit, aord_ptr);
                }
            }
            // The pick is stored even when it is ARD_RANDOM; a real type is then switched off, so
            // a recompute on the same square picks something else.
            set_aorder_l(aiunit, aord_ptr);
            if (aord_ptr.otype_ != AIOrderType.ARD_RANDOM && aord_ptr.otype_ != AIOrderType.ARD_NONE)
            {
                order_ok[aord_ptr.otype_.value_] = false;
            }
        }

        /// <summary>
        /// Runs one pass of the stored order: true asks do_aorder for another pass (a cleared order
        /// is then recomputed), false ends the unit's turn. Most branches first let cmd_tactical
        /// override the order and return its result when it moved the unit.
        /// </summary>
        private bool process_aorder(CUnit aiunit)
        {
            AOrd aord_ptr = storage_.locate_aorder(aiunit.gid_).copy();

            if (aord_ptr.otype_ == AIOrderType.ARD_NONE) return false;

            TacResult tres;
            // ABASE, SUBMERGE and SURFACE all send the same "MO" order with morphAType.
            if (aord_ptr.otype_ == AIOrderType.ARD_ABASE)
            {
                clr_aorder_l(aiunit);
                COrder order = new COrder("MO", aiunit.entry_.morphAType());
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                if (mv != "UD" && mv != "UDA" && mv != "UM")
                    clr_aorder_l(aiunit);
                return false;
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_SUBMERGE)
            {
                clr_aorder_l(aiunit);
                COrder order = new COrder("MO", aiunit.entry_.morphAType());
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                if (mv != "UD" && mv != "UDA" && mv != "UM")
                    clr_aorder_l(aiunit);
                return false;
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_SURFACE)
            {
                clr_aorder_l(aiunit);
                COrder order = new COrder("MO", aiunit.entry_.morphAType());
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                if (mv != "UD" && mv != "UDA" && mv != "UM")
                    clr_aorder_l(aiunit);
                return false;
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_DISBAND)
            {
                // The order is cleared before the unit is disbanded.
                clr_aorder_l(aiunit);
                player_.disbandUnit(aiunit.gid_);
                return false;
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_RANDOM)
            {
                // The order is cleared, so when the random walk returns true a new order is
                // computed.
                clr_aorder_l(aiunit);
                return randomlyMoveUnit(aiunit, aord_ptr);
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_EXPLORE)
            {
                // EXPLORE sends "EX"; the tactical check gets the unit's own square as target.
                tres = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    COrder order = new COrder("EX");
                    string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                    return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_PATROL)
            {
                tres = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    // PATROL ends on arrival and returns true so a new order is chosen in the same
                    // call.
                    if (aiunit.getLoc().areEqual(aord_ptr.tord.loc))
                    {
                        // in position!  clear the order.
                        clr_aorder_l(aiunit);
                        return true;
                    }
                    COrder order = new COrder("MI2", aord_ptr.tord.loc);
                    string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);

                    return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_MOVELOC)
            {
                // MOVELOC counts as done within one square of the target.
                if (player_.mapUtil_.getLocRange(aord_ptr.tord.loc, aiunit.getLoc()) <= 1)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                else
                {
                    // The tactical check gets the target square here, so the first step toward it
                    // is weighed.
                    COrder order = new COrder("MI2", aord_ptr.tord.loc);
                    order.useEmbark_ = true;
                    tres = cmd_tactical(aiunit, aord_ptr, aord_ptr.tord.loc);
                    if (tres.force_tac) return tres.exe_res;
                    else
                    {
                        string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                        return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                    }
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_ATTCITY)
            {
                CProducerUnit tPtr = player_.getAllKnownCityById(aord_ptr.tord.cgid_);
                if (tPtr == null)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                CLoc tLoc = tPtr.getLoc();
                tres = cmd_tactical(aiunit, aord_ptr, tLoc);
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    COrder order = new COrder("MI2", tLoc);
                    string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                    return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_ATTUNIT)
            {
                CUnit tptr = player_.getSpot(aord_ptr.tord.ugid_);
                if (tptr == null)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                // A target farther than this unit's remaining moves plus one turn of moves is
                // dropped.
                if (player_.mapUtil_.getLocRange(tptr.getLoc(), aiunit.getLoc()) > (aiunit.rmvs_ + aiunit.entry_.mvs()))
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                CLoc tLoc = tptr.getLoc();
                tres = cmd_tactical(aiunit, aord_ptr, tLoc);
                if (tres.force_tac)
                    return tres.exe_res;

                COrder order = new COrder("MI2", tLoc);
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_MOVEUNI)
            {
                CUnit tptr = player_.getUnit(aord_ptr.tord.ugid_);
                if (tptr == null)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                CLoc uLoc = aiunit.getLoc();
                CLoc tLoc = tptr.getLoc();
                if (uLoc.areEqual(tLoc))
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                tres = cmd_tactical(aiunit, aord_ptr, tLoc);
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    COrder order = new COrder("MI2", tLoc);
                    order.useEmbark_ = true;
                    string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                    return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_REPAIR)
            {
                tres = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    CProducerUnit tPtr = player_.getCity(aord_ptr.tord.cgid_);
                    if (tPtr == null)
                    {
                        clr_aorder_l(aiunit);
                        return true;
                    }
                    CLoc uLoc = aiunit.getLoc();
                    CLoc tLoc = tPtr.getLoc();
                    if (!uLoc.areEqual(tLoc))
                    {
                        // An "SS" under submerging rules does not enter its repair city: it picks
                        // a random "S" or "A" square next to it, and sends "FR" where it stands
                        // when there is none.
                        if (player_.checkSubmerge_ && aiunit.entry_.utype() == "SS")
                        {
                            List<CLoc> nextToCity = player_.mapUtil_.getSurroundingRng(tLoc, 1);
                            CLoc toBeDone = null;

                            while (nextToCity.Count > 0)
                            {
                                int cindex = player_.random_.nextInt(nextToCity.Count);

                                CLoc lindex = nextToCity[cindex];
                                nextToCity.RemoveAt(cindex);

                                if (lindex.areEqual(tLoc)) continue;
                                string lndch = player_.map_.getMapLocation(lindex);
                                if (lndch == "S" || lndch == "A") { toBeDone = lindex; break; }
                            }

                            if (toBeDone == null)
                            {
                                // After "FR", an ordType_ of "NO" clears the order and asks for
                                // another pass; otherwise the unit stops.
                                player_.setAndExecuteUnitOrder(aiunit.gid_, new COrder("FR"));
                                if (aiunit.ord_.ordType_ == "NO")
                                {
                                    clr_aorder_l(aiunit);
                                    return true;
                                }
                                return false;
                            }
                            tLoc = toBeDone;
                        }
                        COrder order = new COrder("MI2", tLoc);
                        order.useEmbark_ = true;
                        string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                        return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                    }
                    else
                    {
                        player_.setAndExecuteUnitOrder(aiunit.gid_, new COrder("FR"));
                        if (aiunit.ord_.ordType_ == "NO")
                        {
                            clr_aorder_l(aiunit);
                            return true;
                        }
                        else return false;
                    }
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_AR_LOAD)
            {
                CProducerUnit tPtr = player_.getCity(aord_ptr.tord.cgid_);
                if (tPtr == null)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                CLoc tLoc = tPtr.getLoc();
                CLoc uLoc = aiunit.getLoc();
                tres = cmd_tactical(aiunit, aord_ptr, tLoc);
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    ACDat tda = cdat_.get(aord_ptr.tord.cgid_);
                    // Wanted units: 6 for each unit of n_tr_wait, plus 6 more when a "TR" is due
                    // within 10 turns; n_tr_wait 2 with no "TR" due asks for 12 portage.
                    int load = (6 * (tda.f.n_tr_wait + ((tPtr.producing_ == "TR" && tPtr.turnsToCompletion_ < 10) ? 1 : 0)));
                    int curLoad = 0;
                    for (int j = 0; j < player_.units_.Count; j++)
                    {
                        CUnit lptr = player_.units_[j];
                        if (lptr.host_ == tPtr.gid_ && lptr.entry_.lsaCode() == "L")
                        {
                            // Already inside the city: wait there.
                            if (lptr.gid_ == aiunit.gid_) return false;
                            curLoad += lptr.entry_.portage();
                        }
                    }
                    // Heads into the city unless enough land units already wait there and this one
                    // is within 3 squares; even then it heads in half the time and otherwise moves
                    // randomly.
                    if (!(load <= curLoad && player_.mapUtil_.getLocRange(uLoc, tLoc) <= 3) || player_.random_.nextInt(2) == 0)
                    {
                        if (uLoc.areEqual(tLoc))
                        {
                            return false;
                        }
                        else
                        {
                            COrder order = new COrder("MI2", tLoc);
                            order.useEmbark_ = true;
                            string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                            return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                        }
                    }
                    else
                    {
                        return randomlyMoveUnit(aiunit, aord_ptr);
                    }
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_AR_COAST)
            {
                // Already aboard a "TR": the coastal wait is over.
                if (aiunit.host_ != 0)
                {
                    CUnit host = player_.getObjectById(aiunit.host_);
                    if (host.utype_ == "TR")
                    {
                        clr_aorder_l(aiunit);
                        return true;
                    }
                }
                CLoc uLoc = aiunit.getLoc();
                tres = cmd_tactical(aiunit, aord_ptr, uLoc);
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    // Boards any adjacent "TR" with room; otherwise walks to i_loc and waits
                    // there.
                    for (int i = 0; i < player_.units_.Count; i++)
                    {
                        CUnit tPtr = player_.units_[i];
                        if (tPtr.gid_ == aiunit.gid_ || tPtr.utype_ != "TR") continue;
                        CLoc offLoc = tPtr.getLoc();
                        int dist = player_.mapUtil_.getLocRange(uLoc, offLoc);
                        if (dist == 1 && player_.getLoad(tPtr) + aiunit.entry_.portage() <= tPtr.realCapacity())
                        {
                            COrder order = new COrder("MI2", offLoc);
                            order.useEmbark_ = true;
                            string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                            return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                        }
                    }
                    if (uLoc.areEqual(aord_ptr.tord.dual.i_loc)) return false;
                    COrder sorder = new COrder("MI2", aord_ptr.tord.dual.i_loc);
                    sorder.useEmbark_ = true;
                    string pmv = player_.setAndExecuteUnitOrder(aiunit.gid_, sorder);
                    return examineMovementResults(pmv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_TR_COAST)
            {
                CUnit tptr = player_.getUnit(aord_ptr.tord.ugid_);
                if (tptr == null)
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                CLoc tLoc = aiunit.getLoc();
                tres = cmd_tactical(aiunit, aord_ptr, tLoc);
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    AOrd tord = storage_.locate_aorder(tptr.gid_);
                    // Dropped when the waiting unit no longer holds an AR_COAST order or no longer
                    // fits in capacity() minus the current load; otherwise the transport sails to
                    // that order's f_loc and waits there.
                    if (!(tord != null && tord.otype_ == AIOrderType.ARD_AR_COAST) || aiunit.entry_.capacity() - player_.getLoad(aiunit) < tptr.entry_.portage())
                    {
                        clr_aorder_l(aiunit);
                        return true;
                    }
                    if (tLoc.areEqual(tord.tord.dual.f_loc)) return false;
                    COrder order = new COrder("MI2", tord.tord.dual.f_loc);
                    order.useEmbark_ = true;
                    string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                    return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_TR_WAIT)
            {
                tres = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    CProducerUnit tPtr = player_.getCity(aord_ptr.tord.cgid_);
                    if (tPtr == null)
                    {
                        clr_aorder_l(aiunit);
                        return true;
                    }
                    int load = player_.getLoad(aiunit);
                    // In the city: load with "LA", then decide between waiting and leaving.
                    if (aiunit.host_ == tPtr.gid_)
                    {
                        COrder order = new COrder("LA");
                        player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                        int tload = aiunit.entry_.capacity() - load;
                        int ploa = 0;
                        for (int j = 0; j < player_.units_.Count; j++)
                        {
                            CUnit lptr = player_.units_[j];
                            if ((lptr.gid_ == aiunit.gid_ || lptr.host_ != tPtr.gid_) || lptr.entry_.lsaCode() != "L") continue;
                            ploa += lptr.entry_.portage();
                        }
                        // Stays when the room left exceeds the land units still in the city by at
                        // least 2 and the city finishes a land unit within 3 turns. Example:
                        // capacity 6, load 0 and two units of portage 1 ashore give 2 + 2 <= 6.
                        if (ploa + 2 <= tload && tPtr.producing_ != "CNUT" && player_.query_.unitQuery(tPtr.producing_).lsaCode() == "L" && tPtr.turnsToCompletion_ < 3)
                        {
                            return false;
                        }
                        else
                        {
                            // Otherwise leaves: toward a delivery target when ploa is positive and
                            // find_trans_tgt finds one, else the order is dropped.
                            TrTgt ttgt = find_trans_tgt(aiunit);
                            if (ploa > 0 && ttgt != null)
                            {
                                aord_ptr.tord.trt.set(ttgt);
                                aord_ptr.otype_ = AIOrderType.ARD_TR_TGT;
                                set_aorder_l(aiunit, aord_ptr);
                                return true;
                            }
                            else
                            {
                                clr_aorder_l(aiunit);
                                return true;
                            }
                        }
                    }
                    else
                    {
                        ACDat tda = cdat_.get(tPtr.gid_);
                        if (tda.f.n_ar_load == 0)
                        {
                            // No demand left: the order is dropped and TR_WAIT allowed again for
                            // the next pick.
                            order_ok[AIOrderType.ARD_TR_WAIT.value_] = true;
                            clr_aorder_l(aiunit);
                            return true;
                        }
                        COrder order = new COrder("MI2", tPtr.getLoc());
                        order.useEmbark_ = true;
                        string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                        return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                    }
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_TR_TGT)
            {
                tres = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (tres.force_tac) return tres.exe_res;
                else
                {
                    int load = player_.getLoad(aiunit);
                    CProducerUnit currentCity = player_.getCity(aiunit.host_);
                    // Empty and not inside a city: nothing to deliver.
                    if (load == 0 && currentCity == null)
                    {
                        clr_aorder_l(aiunit);
                        return true;
                    }
                    CLoc tLoc = aord_ptr.tord.trt.iloc;
                    CLoc uLoc = aiunit.getLoc();
                    // More than one square from the landing square: keep sailing.
                    if (player_.mapUtil_.getLocRange(tLoc, uLoc) > 1)
                    {
                        COrder order = new COrder("MI2", tLoc);
                        order.useEmbark_ = true;
                        string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                        return examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                    }
                    else
                    {
                        uLoc = aiunit.getLoc();
                        CUnit tptr = player_.getUnit(aiunit.gid_);
                        if (tptr == null) return false;
                        int dist = player_.mapUtil_.getLocRange(tLoc, uLoc);

                        if (!(uLoc.areEqual(tLoc) || dist <= 1))
                        {
                            return false;
                        }
                        else
                        {
                            load = player_.getLoad(aiunit);
                            if (load > 0)
                            {
                                for (int j = 0; j < aiunit.cunits_.Count; j++)
                                {
                                    // At the landing: each carried unit gets ARD_NONE and is
                                    // placed at the queue end so it is ordered afresh; the
                                    // transport stops.
                                    set_aorder(aiunit.cunits_[j], AIOrderType.ARD_NONE);
                                    player_.queueManager_.placeAtQueueEnd(player_.getUnit(aiunit.cunits_[j]));
                                }
                                return false;
                            }
                            else
                            {
                                clr_aorder_l(aiunit);
                                return true; /* unloaded, done */
                            }
                        }
                    }
                }
            }
            else if (aord_ptr.otype_ == AIOrderType.ARD_TRANS)
            {
                // ARD_TRANS holds only while the host is a "TR"; when the host is still in the
                // queue, this unit is placed at the queue end.
                CUnit tptr = player_.getUnit(aiunit.host_);
                if (tptr == null || tptr.utype_ != "TR")
                {
                    clr_aorder_l(aiunit);
                    return true;
                }
                if (player_.queueManager_.inQueue(tptr)) player_.queueManager_.placeAtQueueEnd(aiunit);
                TacResult ref_res = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                return ref_res.exe_res;
            }
            else
            {
                // Other order types only get the tactical check.
                TacResult ref_res = cmd_tactical(aiunit, aord_ptr, aiunit.getLoc());
                if (ref_res.force_tac) return ref_res.exe_res;
                else return false;
            }
        }

        /// <summary>
        /// Returns TacResult(moved, result). A unit without moves left is never overridden. A
        /// square must beat 0, or -20000 once the order is forced aside, and fuel penalties apply
        /// to units with a range.
        /// </summary>
        private TacResult cmd_tactical(CUnit aiunit, AOrd aord_ptr, CLoc tgt_loc)
        {
            /* Simple tactical code: scores the unit's own square and the eight squares around it
               and, when one of them scores better than following the order, moves the unit there. */

            if (aiunit.rmvs_ == 0) return new TacResult(false, false);

            // Direction 8 is used when there is no target or the unit stands on it.
            int mdir = 8;
            if (tgt_loc != null && !tgt_loc.areEqual(aiunit.getLoc()))
            {
                mdir = player_.map_.move_dir_l(aiunit.getLoc(), tgt_loc);
            }

            // A null square ends the check without override.
            CLoc ctgt_loc = player_.map_.getNextLocationFromDir(aiunit.getLoc().x, aiunit.getLoc().y, mdir);
            if (ctgt_loc == null) return new TacResult(false, false);

            for (int i = 0; i <= 8; i++)
            {
                myV[i] = 0;
                myTloc[i] = null;
            }

            /* always evaluate staying there first */
            if (player_.foUnit_ != null) myV[8] = -11000;
            else myV[8] = eval_mloc(aiunit, aord_ptr, aiunit.getLoc(), true);
            myTloc[8] = aiunit.getLoc();
            // force_tac first marks that the order itself must give way; dt_flag marks low fuel.
            bool force_tac = false;
            bool dt_flag = false;
            // Fuel logic for units whose mvr() is set: curRange is the distance to the nearest
            // home, plus 2*rmvr_ when that home moves.
            if (tgt_loc != null && aiunit.entry_.mvr() != 0)
            {
                // homeunit check setup and stuff
                CUnit orgUnit = get_home_loc(aiunit, aiunit.getLoc(), true);
                if (orgUnit != null)
                {
                    int curRange = player_.mapUtil_.getLocRange(aiunit.getLoc(), orgUnit.getLoc());
                    if (orgUnit.entry_.mvs() != 0)
                    {
                        curRange += 2 * aiunit.rmvr_;
                    }
                    int mxUnitRange = aiunit.rmvr_ * aiunit.entry_.mvs();
                    int unitValue = player_.value_of_unit(aiunit);

                    // Beyond what full rmvr_ turns cover, staying costs the unit's value.
                    if (mxUnitRange < curRange)
                    {
                        myV[8] -= unitValue;
                    }

                    mxUnitRange += aiunit.rmvs_;
                    // Low fuel when home is within 2 of the total reach: rmvr_ 2, mvs 10 and rmvs_
                    // 7 give 27, so a home 26 away sets it.
                    if (curRange > mxUnitRange - 2)
                    {
                        // Are we too low on fuel to rip around?
                        dt_flag = true;
                    }

                    // Forced Tac location target!
                    CUnit tgtHome = get_home_loc(aiunit, tgt_loc, true);
                    // The order is forced aside when reaching the target and then its nearest home
                    // exceeds the total reach.
                    if (tgtHome != null)
                    {
                        curRange = player_.mapUtil_.getLocRange(aiunit.getLoc(), tgt_loc) + player_.mapUtil_.getLocRange(tgt_loc, tgtHome.getLoc());
                        if (tgtHome.entry_.mvs() != 0) curRange += 2 * aiunit.rmvr_;
                        if (curRange > mxUnitRange)
                        {
                            force_tac = true;
                            player_.elogger_.info("Force Tac due to fuel for " + aiunit);
                        }
                    }
                }
            }

            // Standing on a bad target square also forces a move.
            if (myV[8] < 0 && (tgt_loc != null && tgt_loc.areEqual(myTloc[8])))
            {
                force_tac = true; // Location is our target and is bad..  Pick another spot
            }

            /* computer move values */
            for (int j = 0; j < 8; j++)
            {
                CLoc tloc = player_.map_.getNextLocationFromDir(aiunit.getLoc().x, aiunit.getLoc().y, j);
                if (tloc != null)
                {
                    /* Check move ability, forces us often to stay */
                    int mv = player_.mv_cost(tloc, aiunit.level_, aiunit);

                    // canMove is taken before the bombard substitution, so a square reachable
                    // only by bombarding is scored without the neighbour scan.
                    bool canMove = mv != int.MaxValue && mv >= 0 && mv <= aiunit.rmvs_;

                    // A bombard-capable unit scores an otherwise impassable square at cost 1.
                    if (mv == int.MaxValue && aiunit.entry_.canSeaBombardAttack()) mv = 1;
                    if (mv != int.MaxValue && mv >= 0 && mv <= aiunit.rmvs_)
                    {
                        myTloc[j] = tloc;
                        // Added to what the slot already holds, so a raise from the square
                        // opposite is kept.
                        myV[j] += eval_mloc(aiunit, aord_ptr, tloc, canMove);
                        if (myV[j] < 0)
                        {
                            myV[CMapUtil.rdir_tab[j]] -= myV[j] / 4; /* cover direction squares */
                        }

                        // Evaluate Range out of Base
                        int mx_range = aiunit.rmvr_ * aiunit.entry_.mvs();
                        // With dt_flag, each square from which the nearest home is at mx_range or
                        // more loses the unit's value.
                        int local_v = player_.value_of_unit(aiunit);

                        if (dt_flag)
                        {
                            CUnit tHome = get_home_loc(aiunit, tloc, true);
                            // No home from the square counts as home out of range.
                            int usedr = (tHome == null) ? mx_range : player_.mapUtil_.getLocRange(tloc, tHome.getLoc());
                            if (tHome != null && tHome.entry_.mvs() != 0) usedr += 2 * aiunit.rmvr_;

                            if (!(usedr < mx_range)) myV[j] -= local_v;
                        }

                        // A bad first step toward the target forces the override for a unit that
                        // isRunaway marks.
                        if (myV[j] < 0 && ctgt_loc.areEqual(tloc) && player_.utmaps_.isRunaway(aiunit))
                            force_tac = true;
                    }
                    else
                    {
                        // -32000 also lies below the forced threshold of -20000, so such a square
                        // is never chosen.
                        myV[j] = -32000; /* big number to make sq unsearchable */
                    }
                }
            }

            // The highest myV wins, ties going to the lower index; from here on force_tac means a
            // square was found.
            int bestv = 0;
            if (force_tac)
            {
                bestv = -20000;
            }
            force_tac = false;
            CLoc bestv_loc = null;
            for (int i = 0; i <= 8; i++)
            {
                if (myV[i] > bestv)
                {
                    bestv = myV[i];
                    bestv_loc = myTloc[i];
                    force_tac = true;
                }
            }

            // The stored order is cleared, so the next pass in do_aorder computes a new one.
            if (force_tac && bestv_loc != null)
            {
                clr_aorder_l(aiunit);
                COrder order = new COrder("MI2", bestv_loc);
                player_.elogger_.info("Tactical Overrides order : " + Convert.ToString(aord_ptr.otype_.desc_) + "  for  " + aiunit + " to go to location " + bestv_loc + " score: " + Convert.ToString(bestv));
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                bool exe_res = examineMovementResults(mv, aiunit.gid_) == GO_4_IT;
                return new TacResult(true, exe_res);
            }
            else
            {
                return new TacResult(false, false);
            }
        }

        /// <summary>
        /// Scores one square for a tactical step: a city there, otherwise a unit standing there,
        /// then threats from its neighbours when canMove is true and the square is not an own city.
        /// </summary>
        private int eval_mloc(CUnit aiunit, AOrd aord_ptr, CLoc loc, bool canMove)
        {
            CUnit cptr = aiunit;
            int oflag = 0;
            int v = 0;
            string land = player_.map_.getMapLocation(loc.x, loc.y);
            if (land == "C" && !player_.map_.isWasteland(loc))
            {
                CProducerUnit tcptr = player_.cheat_.getCityByLocation(player_.position_, loc);
                // An unresolved city square scores -20000.
                if (tcptr == null) return -20000;

                if (tcptr.owner_ != player_.position_)
                {
                    // City capturers gain 1000 on a foreign city, "B" city combat units bomb only
                    // owned ones, and all others lose 1000.
                    if (aiunit.entry_.canCityCapture()) v += 1000;
                    else if (aiunit.entry_.cityCombat() == "B" && tcptr.owner_ != -1)
                    {
                        // Example: bomb value 83, random 10 and agres 50 give -65 + 10 + 10 + 83 =
                        // 38, plus 10 when this city is the order's target.
                        int tmp_v = -65 + player_.random_.nextInt(20) + player_.agres / 5 + value_of_bomb(aiunit.utype_, aiunit.entry_.bombEff(), tcptr);
                        if (aord_ptr.otype_ == AIOrderType.ARD_ATTCITY && aord_ptr.tord.cgid_ == tcptr.gid_) tmp_v += 10;
                        // The bomb score is added when it is negative, or when hate for the owner
                        // is above MIN_HATE.
                        if (tmp_v < 0 || player_.hate[tcptr.owner_] > EDIEPlayer.MIN_HATE) v += tmp_v;
                    }
                    else v -= 1000;
                }
                else
                {
                    // Own city: oflag 1 normally, -1 when a capturing enemy is near; either value
                    // skips the neighbour scan.
                    oflag = 1;
                    for (int j = 0; j < player_.spots_.Count; j++)
                    {
                        CUnit eptr = player_.spots_[j];
                        if (eptr.entry_.isCity()) continue;
                        if (!eptr.entry_.canCityCapture()) continue;
                        int lvs = player_.mapUtil_.getLocRange(loc, eptr.getLoc());
                        if (lvs > PROXIMITY_WAIVER) continue;

                        oflag = -1;
                        break;
                    }
                }
            }
            else
            {
                // Non-city square: the unit found there decides the score.
                CUnit brd = player_.getHostAtLoc(loc, "L", 0);
                if (brd != null && brd.owner_ != -1)
                {
                    if (brd.owner_ != player_.position_)
                    {
                        if (player_.map_.getMapLocation(loc.x, loc.y) != "B" && aiunit.entry_.canMove(player_.map_.getMapLocation(loc.x, loc.y)))
                        {
                            // Enemy unit the attacker can move onto: -65 + random(20) + agres/5 +
                            // value_of_attack, plus 5 + random(20) if it is the order's target,
                            // plus 100 against a "TR", plus 100 one time in five against a land
                            // unit whose owner isEvilHuman reports.
                            int tv = -65 + player_.random_.nextInt(20) + player_.agres / 5 + value_of_attack(aiunit, brd, loc);
                            if (aord_ptr.otype_ == AIOrderType.ARD_ATTUNIT && aord_ptr.tord.loc.areEqual(loc)) tv += 5 + player_.random_.nextInt(20);
                            CPlayer ownerPlayer = player_.players_[brd.owner_];
                            player_.elogger_.info("1- Calc v " + Convert.ToString(tv) + " for " + aiunit + " vs " + brd);
                            v += tv;
                            if (brd.utype_ == "TR") v += 100;
                            if (ownerPlayer.isEvilHuman() && brd.entry_.isLand())
                            {
                                if (player_.random_.nextInt(5) == 0) v += 100;
                            }
                            player_.elogger_.info("1- Calc value " + Convert.ToString(v) + " for " + aiunit + " vs " + brd);
                        }
                        else if (aiunit.entry_.canSeaBombardAttack() && !brd.entry_.isAir())
                        {
                            int tv = -65 + player_.random_.nextInt(20) + player_.agres / 5 + value_of_attack(aiunit, brd, loc);
                            player_.elogger_.info("2- Calc v " + Convert.ToString(tv) + " for " + aiunit + " vs " + brd);
                            v += tv;
                            if (brd.utype_ == "TR") v += 100;
                            player_.elogger_.info("2- Calc value " + Convert.ToString(v) + " for " + aiunit + " vs " + brd);
                        }
                        else
                        {
                            // Any other foreign unit cannot be attacked and costs 1000.
                            v -= 1000;
                        }
                    }
                    else if (brd.gid_ != aiunit.gid_)
                    {
                        // Another own unit here becomes the attacker for the neighbour scan.
                        cptr = brd;
                    }
                }
                else if (brd != null)
                {
                    // An unowned unit on a passable square that is not "B" adds random(20).
                    if (player_.map_.getMapLocation(loc.x, loc.y) != "B" && aiunit.entry_.canMove(player_.map_.getMapLocation(loc.x, loc.y)))
                    {
                        int trand = player_.random_.nextInt(20);
                        v += trand;
                    }
                }
            }
            // Neighbour scan: each adjacent unit not owned by this player whose attack value
            // exceeds 50 adds (tv - 47)/4, so 83 adds 9; city capturers add 10 per adjacent
            // foreign city.
            if (oflag == 0 && canMove)
            {
                for (int j = 0; j < 8; j++)
                {
                    CLoc ttloc = player_.map_.getNextLocationFromDir(loc.x, loc.y, j);
                    if (ttloc == null) continue;
                    CUnit brd = player_.getHostAtLoc(ttloc, "L", 0);
                    if (brd != null && brd.owner_ != player_.position_)
                    {
                        int tv = value_of_attack(cptr, brd, ttloc);
                        player_.elogger_.info("3- Calc v " + Convert.ToString(tv) + " for " + aiunit + " vs " + brd);
                        if (tv > NS_BASE)
                            v += (tv - 47) / 4;
                        player_.elogger_.info("3- Calc value " + Convert.ToString(v) + " for " + aiunit + " vs " + brd);
                    }

                    string tland = player_.map_.getMapLocation(ttloc.x, ttloc.y);
                    if (aiunit.entry_.canCityCapture() && tland == "C" && !player_.map_.isWasteland(ttloc))
                    {
                        CProducerUnit brdcity = (CProducerUnit)player_.getHostAtLoc(ttloc, "L", 0);
                        if (brdcity != null && brdcity.owner_ != player_.position_) v += 10;
                    }
                }
            }
            else if (oflag == -1) v -= 10;
            return v;
        }

        /// <summary>
        /// Expected gain of an attack as a share of 100, prob being treated as a percentage.
        /// Example: defender value 100 at prob 60 gives av 6000, scaled by attacker damage 1
        /// against 2 hits left to 4*6000/10 = 2400; attacker value 100 at 40 gives 4000, scaled by
        /// damage 2 against 3 hits left to 2133; result 240000/4533 = 52.
        /// </summary>
        private int value_of_attack(CUnit aptr, CUnit dptr, CLoc loc)
        {
            if (dptr.entry_.isCity() && aptr.entry_.canCityCapture())
            {
                player_.elogger_.info("value_of_attack: Att->" + aptr.utype_ + "  Def->" + dptr.utype_ + " City Capture 1000");
                return 1000;
            }

            int prob = player_.query_.attackProbability(aptr.utype_, aptr.owner_, aptr.readiness_, aptr.dmg_, dptr.utype_, dptr.owner_, dptr.readiness_, player_.map_.getMapLocation(loc.x, loc.y));

            int av = (player_.value_of_unit(dptr) * prob);
            int mx_reduce = dptr.entry_.maxHits() - dptr.dmg_;
            // The scaling applies only when one hit cannot finish the unit.
            if (aptr.entry_.damage() < mx_reduce)
            {
                av = (4 * av * aptr.entry_.damage()) / (mx_reduce * 5);
            }
            // Returns before the division when av is 0.
            if (av == 0)
            {
                player_.elogger_.info("value_of_attack: Att->" + aptr.utype_ + "  Def->" + dptr.utype_ + " IS ZERO");
                return 0;
            }

            int dv = player_.value_of_unit(aptr) * (100 - prob);
            mx_reduce = aptr.entry_.maxHits() - aptr.dmg_;
            if (dptr.entry_.damage() < mx_reduce) dv = (4 * dv * dptr.entry_.damage()) / (mx_reduce * 5);
            int temp = (av * 100) / (av + dv);
            player_.elogger_.info("value_of_attack: Att->" + aptr.utype_ + "  Def->" + dptr.utype_ + " = " + Convert.ToString(temp) + " [ av: " + Convert.ToString(av) + " dv: " + Convert.ToString(dv) + "]");
            return temp;
        }

        /// <summary>
        /// Takes up to 2*mvs random single steps ("MD" with a direction), letting cmd_tactical
        /// override before each. Returns true after all steps and false when a step stops the unit.
        /// </summary>
        private bool randomlyMoveUnit(CUnit aiunit, AOrd aord_ptr)
        {
            for (int i = 0; i < (2 * aiunit.entry_.mvs()); i++)
            {
                int dir = player_.random_.nextInt(8);

                COrder order = new COrder("MD", dir);

                TacResult ref_res = cmd_tactical(aiunit, aord_ptr, player_.map_.getNextLocationFromDir(aiunit.getLoc().x, aiunit.getLoc().y, dir));
                if (ref_res.force_tac) return ref_res.exe_res;
                string mv = player_.setAndExecuteUnitOrder(aiunit.gid_, order);
                if (examineMovementResults(mv, aiunit.gid_) != GO_4_IT) return false;
            }
            return true;
        }

        /// <summary>
        /// Clears every order of type ATTCITY, ATTUNIT, MOVEUNI or TR_TGT that names gid in any of
        /// its three target fields; only the list from getFoursome is checked.
        /// </summary>
        public void removeAsTarget(uint gid)
        {
            vecWalks++;
            List<AOrd> tlist = storage_.getFoursome();

            for (int i = 0; i < tlist.Count; i++)
            {
                vecTotals++;
                AOrd chk = tlist[i];
                if ((chk.otype_ == AIOrderType.ARD_ATTCITY || chk.otype_ == AIOrderType.ARD_ATTUNIT || chk.otype_ == AIOrderType.ARD_MOVEUNI || chk.otype_ == AIOrderType.ARD_TR_TGT) &&
                    (chk.tord.cgid_ == gid || chk.tord.ugid_ == gid || chk.tord.trt.tcgid_ == gid))
                {
                    CUnit tptr = player_.getUnit(chk.gid_);
                    // A unit already gone loses its order with its own DOE.
                    if (tptr != null) clr_aorder_l(tptr);
                }
            }
        }

        /// <summary>
        /// Restores a manager from encoded data: each flag comes from the attribute
        /// ORD_OK_ATTR_PREFIX plus its index, a missing attribute leaving it false, and each child
        /// under AOrd.TAGS becomes a stored order. It must mirror encodeAttr and encodeChildren.
        /// </summary>
        public AOrdManager(Dictionary<string, string> caMap, CEncodedObjectInputBufferI bin, EDIEPlayer player)
        {
            player_ = player;
            logger_ = new CSubLog("AOrdManager",player_.realLog_);
            loopCheck_ = new LoopCheck(MX_SEARCH,logger_);

            cdat_ = player_.cdat_;

            buildMaps();

            // Attributes
            for (int i = 0; i < AIOrderType.N_ARD; i++)
            {
                if (!caMap.ContainsKey(ORD_OK_ATTR_PREFIX + Convert.ToString(i)))
                    order_ok[i] = false;
                else
                    order_ok[i] = EncodeUtil.fromBoolString(caMap[ORD_OK_ATTR_PREFIX + Convert.ToString(i)]);
            }

            // Children

            bin.nextTag(AOrd.TAGS);
            if (bin.hasChildren())
            {
                bin.firstChild();
                while (!bin.reachedEndTag(AOrd.TAGS))
                {
                    AOrd aord = new AOrd(bin);
                    storage_.addAOrd(aord);
                }
            }
            bin.endTag(AOrd.TAGS);
        }

        /// <summary>
        /// One attribute per order type, read back by the decoding constructor.
        /// </summary>
        public void encodeAttr(CEncodedObjectOutputBufferI output)
        {
            for (int i = 0; i < AIOrderType.N_ARD; i++)
                output.addAttr(ORD_OK_ATTR_PREFIX + Convert.ToString(i), EncodeUtil.makeBoolString(order_ok[i]));
        }

        /// <summary>
        /// Writes every stored order inside one AOrd.TAGS element.
        /// </summary>
        public void encodeChildren(CEncodedObjectOutputBufferI output)
        {
            output.openObject(AOrd.TAGS);
            List<AOrd> beforeList = storage_.getListForWalk();
            for (int ind = 0; ind < beforeList.Count; ind++) beforeList[ind].encode(output);
            output.objectEnd();
        }

        /// <summary>
        /// Drops orders whose unit, or any nonzero target id, no longer resolves through
        /// getObjectById. The walk runs over a separate list so removals from storage_ leave it
        /// intact, and one removal skips the order's other checks.
        /// </summary>
        public void verify()
        {
            List<AOrd> before = new List<AOrd>();


            List<AOrd> tmpVec = storage_.getListForWalk();
            for (int ind = 0; ind < tmpVec.Count; ind++) before.Add(tmpVec[ind]);

            for (int ind = 0; ind < before.Count; ind++)
            {
                AOrd ord = before[ind];
                CUnit tptr = player_.getObjectById(ord.gid_);
                if (tptr == null)
                {
                    logger_.info("Removing order for: " + ord.gid_);
                    storage_.removeAOrd(ord);
                    continue;
                }
                if (ord.tord.ugid_ != 0)
                {
                    CUnit ugtptr = player_.getObjectById(ord.tord.ugid_);
                    if (ugtptr == null)
                    {
                        logger_.info("Removing order for lost u target: " + ord.tord.ugid_);
                        storage_.removeAOrd(ord);
                        continue;
                    }
                }
                if (ord.tord.cgid_ != 0)
                {
                    CUnit cgtptr = player_.getObjectById(ord.tord.cgid_);
                    if (cgtptr == null)
                    {
                        logger_.info("Removing order for lost c target: " + ord.tord.cgid_);
                        storage_.removeAOrd(ord);
                        continue;
                    }
                }
                if (ord.tord.trt.tcgid_ != 0)
                {
                    CUnit ttgtptr = player_.getObjectById(ord.tord.trt.tcgid_);
                    if (ttgtptr == null)
                    {
                        logger_.info("Removing order for lost tc target: " + ord.tord.trt.tcgid_);
                        storage_.removeAOrd(ord);
                        continue;
                    }
                }
            }
        }


        /// <summary>
        /// Drops every order whose pidx is in remVec, walking a separate list as verify does.
        /// </summary>
        public void removeProjects(List<int> remVec)
        {
            if (remVec.Count == 0) return;
            List<AOrd> before = new List<AOrd>();

            List<AOrd> tmpVec = storage_.getListForWalk();
            for (int ind = 0; ind < tmpVec.Count; ind++) before.Add(tmpVec[ind]);

            for (int ind = 0; ind < before.Count; ind++)
            {
                AOrd ord = before[ind];
                bool rem = false;
                for (int res = 0; res < remVec.Count; res++)
                {
                    if (ord.pidx != remVec[res]) continue;
                    logger_.info("Removing order for lost project: " + ord.pidx);
                    rem = true;
                    break;
                }

                if (rem)
                {
                    storage_.removeAOrd(ord);
                }
            }
        }

        /// <summary>
        /// Maps a command result string to one of the four codes.
        /// </summary>
        private string examineMovementResults(string mv, uint gid)
        {
            switch (mv)
            {
                // These results never let the unit go on.
                case "UD":
                case "UDA":
                    return NEVER_WILL;

                // These end the unit's processing too.
                case "NP":
                case "LIF":
                case "FA":
                case "PRE":
                    return NO_REPEAT;

                // These wait for the next turn.
                case "ROP":
                case "ROPED":
                case "NEP":
                    return NEXT_TURN;

                // These go on only while the unit has moves left (rmvs_ not 0).
                case "ED":
                case "ECN":
                case "EN":
                case "NCN":
                case "NN":
                case "RDL":
                case "RDLED":
                case "SS":
                case "CBT":
                    CUnit tptr = player_.getObjectById(gid);
                    return (tptr.rmvs_ != 0) ? GO_4_IT : NEXT_TURN;

                case "MOR": // Morphed a unit, needs repeat
                            // Set to Hold Mode
                    CUnit mptr = player_.getObjectById(gid);
                    // When not yet in "HM", the "HM" order is sent and its raw result string
                    // returned instead of a code; callers compare it with GO_4_IT like any code.
                    if (mptr.ord_.ordType_ != "HM")
                    {
                        return player_.setAndExecuteUnitOrder(gid, new COrder("HM"));
                    }
                    return NO_REPEAT;

                // Any other result stops the unit.
                default:
                    return NO_REPEAT;
            }
        }
    }
}
