/*
 * Each test builds a TestWorld from a text script of settings, seats, map, cities and units,
 * creates players for chosen seats (sometimes with hints), and then either plays whole turns with
 * the game's playTurn or sends single events through processEvent. The assertions read the
 * player's public state, such as hates, ratios, city data, orders and projects. Some also check
 * the game's account, whose lines take the "Name: text" form that Seat.say writes. Most scripts
 * start from the shared EE head and add their own city and unit lines after the map.
 */
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.newengine;
using com.zennedex.empire.newengine.ai.edie;
using Xunit;

/// <summary>
/// One test for each job of shared/DESIGN.md, run through EDIEAI and EDIEPlayer on the stand-in game.
/// </summary>
public class JobTests {
    /// <summary>
    /// Two AI seats and one human seat. The tests address them as seats 0, 1 and 2 in this order,
    /// and Green, at 2, is the human seat that taunts can reach.
    /// </summary>
    private const string SEATS = "seat AI Blue\nseat AI Red\nseat HUMAN Green\n";
    /// <summary>
    /// Shared script head: the EEUNITS set, exploration, drain 80 and seed 3, then the seats and
    /// the map. Tests that need another unit set or drain write their own head instead.
    /// </summary>
    private const string EE = "set EEUNITS\nexploration on\ndrain 80\nseed 3\n" + SEATS + TestWorld.MAP;

    [Fact]
    public void SetupDescription_hintsAndBuildSets() {
        EDIEAI factory = new EDIEAI();
        CDLLHints h = factory.getHints();
        Assert.Equal("EDIE", h.info_.key_);
        Assert.Equal("3.0", h.info_.getValue());
        Assert.Equal(4, h.hints_.Count);
        Assert.Equal("NULL", h.getValue(AIPlayerData.GENERAL_NAME));
        Assert.Equal("false", h.getValue("TSMACK"));
        Assert.Equal("false", h.getValue(AIPlayerData.IMMUNE));
        Assert.Equal("NULL", h.getValue(AIPlayerData.GENERAL_FILE_NAME));
        Assert.Equal(new List<string> { "EBUNITS", "ESUNITS", "EAUNITS", "EEUNITS" }, factory.bestBuildSets());
    }

    [Fact]
    public void NewPlayer_leaderFromFileThenNameHintThenPool() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 IN 100 - Anvil\n");
        string names = Path.Combine(w.dir_, "names.txt");
        // The name sits after an empty line and is padded with blanks, so getting Hannibal back
        // shows that blank lines are skipped and the name is trimmed.
        File.WriteAllText(names, "\n  Hannibal \n");
        CDLLHints h = w.hints(AIPlayerData.GENERAL_NAME, "Rommel");
        h.hints_[AIPlayerData.GENERAL_FILE_NAME].setValue(names);
        Assert.Equal("Hannibal", w.create(0, h).pname_);
        // A file whose name reads NULL counts as giving no name, so the name hint Rommel is used.
        File.WriteAllText(names, "NULL\n");
        Assert.Equal("Rommel", w.create(0, h).pname_);
        // A file that does not exist also falls back to the hint, and create must not throw.
        h.hints_[AIPlayerData.GENERAL_FILE_NAME].setValue(Path.Combine(w.dir_, "missing.txt"));
        Assert.Equal("Rommel", w.create(0, h).pname_);
        // With both sources at NULL the name comes from a pool. The test does not pin which name
        // is chosen, so it only rules out the three names it has already seen.
        h.hints_[AIPlayerData.GENERAL_NAME].setValue("NULL");
        string pooled = w.create(0, h).pname_;
        Assert.False(pooled == "NULL" || pooled == "Rommel" || pooled == "Hannibal");
    }

    [Fact]
    public void GameStart_hateInterestAndMuddledRatios() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 IN 100 - Anvil\n");
        EDIEPlayer p = w.create(0);
        // Delivers the game-start event straight to the player, without playing a turn.
        p.processEvent(new CGameEvent("GSE", 0), p.realLog_);
        // The array holds four slots for three seats. The three seat slots start at hate 0 with
        // interest bival, while the fourth slot's interest is fixed at 10.
        Assert.Equal(4, p.hate.Length);
        // Integer division: an agres of 47 gives 5 + 52/10 = 10, and 44 gives 5 + 49/10 = 9.
        Assert.Equal(5 + (p.agres + 5) / 10, p.bival);
        for (int i = 0; i < 3; i++) {
            Assert.Equal(0, p.hate[i]);
            Assert.Equal(p.bival, p.ival[i]);
        }
        Assert.Equal(10, p.ival[3]);
        int sum = 0;
        foreach (string t in p.query_.getAllTypes()) {
            int b = p.utmaps_.b_uratio.valueOf(t);
            int r = p.uratio.valueOf(t);
            // Each muddled ratio must stay within 5% of its base, with both bounds rounded down. A
            // base of 80 allows 76 to 84, and a base of 0 allows only 0.
            Assert.InRange(r, b * 95 / 100, b * 105 / 100);
            sum += r;
        }
        // s_uratio must be the total of the muddled values, not of the base ones.
        Assert.Equal(sum, p.s_uratio);
    }

    [Fact]
    public void StartOfTurn_reviewDueAndReportedCitiesQueued() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 IN 100 - Anvil\n");
        EDIEPlayer p = w.create(0);
        List<CProductionReportData> reports = new List<CProductionReportData>();
        reports.Add(new CProductionReportData("PC", 7));
        reports.Add(new CProductionReportData("XX", 8));
        reports.Add(new CProductionReportData("EI", 9));
        // Only the PC and EI reports put their cities up for production review, and XX is dropped,
        // so prodReview_ keeps gids 7 and 9 in report order. The start-of-turn event also sets the
        // strategy review flag.
        p.processEvent(new CStartTurn(reports), p.realLog_);
        Assert.True(p.stratReview_);
        Assert.Equal(new List<uint> { 7, 9 }, p.prodReview_);
    }

    [Fact]
    public void StrategyReview_ratiosThreatAndProjects() {
        // Blue owns Anvil with an army on it, and neutral Fallow lies at (3,3). Red has an army at
        // (4,1), and Green's ship sits at (11,4), next to Blue's Harbour at (10,4).
        TestWorld w = new TestWorld(EE + "city 0 2 2 CNUT 100 - Anvil\ncity -1 3 3 CNUT 100 - Fallow\nunit 0 IN 2 2\nunit 1 IN 4 1\n"
            + "city 0 10 4 CNUT 100 - Harbour\nunit 2 BB 11 4\n");
        EDIEPlayer p = w.create(0);
        w.game_.playTurn();
        // After one full turn the review must have set AR to 80 and IN to 120, and s_uratio must
        // again equal the sum over every key.
        Assert.Equal(80, p.uratio.valueOf("AR"));
        Assert.Equal(120, p.uratio.valueOf("IN"));
        int sum = 0;
        foreach (string t in p.uratio.getKeys()) sum += p.uratio.valueOf(t);
        Assert.Equal(sum, p.s_uratio);
        CProducerUnit anvil = w.game_.cityAt(2, 2);
        // Red's army near Anvil must give that city a positive land threat.
        Assert.True(p.cdat_.get(anvil.gid_).f.threat.el > 0);
        // A ship next to a city on land adds no land threat.
        Assert.Equal(0, p.cdat_.get(w.game_.cityAt(10, 4).gid_).f.threat.el);
        // find_cproj looks up a project by city gid: Blue's threatened city must get a protect
        // project and the neutral city a capture project.
        Assert.Equal(AProj.P_PROTECT, p.aproj_.find_cproj(anvil.gid_).type);
        Assert.Equal(AProj.P_CAPTURE, p.aproj_.find_cproj(w.game_.cityAt(3, 3).gid_).type);
    }

    [Fact]
    public void CityProduction_idleCityGetsABuild() {
        // Uses EBUNITS with one idle city. After one turn the city must be building IN, and the
        // account must report that choice.
        TestWorld w = new TestWorld("set EBUNITS\ndrain 80\n" + SEATS + TestWorld.MAP + "city 0 2 2 CNUT 100 - Anvil\n");
        w.create(0);
        w.game_.playTurn();
        Assert.Equal("IN", w.game_.cityAt(2, 2).producing_);
        Assert.Contains("Blue: production: Anvil -> IN", w.account());
    }

    [Fact]
    public void UnitOrders_armyAttacksTheEnemyNextToIt() {
        TestWorld w = new TestWorld(EE + "unit 0 IN 2 2\nunit 2 IN 3 2\n");
        EDIEPlayer p = w.create(0);
        // Taken before the turn; the first unit line is Blue's army at (2,2), next to Green's army
        // at (3,2).
        CUnit army = p.units_[0];
        w.game_.playTurn();
        Assert.Contains("Blue: fight: IN#" + army.gid_ + " attacks Green IN#", w.account());
        // Seat.executeOrder tallies each order under its type and result joined by a space, and
        // endTurn prints that key. So this checks that an MI2 order ended in CBT.
        Assert.Contains("MI2 CBT", w.account());
    }

    [Fact]
    public void UnitDeath_deadUnitLeavesOrdersQueueAndTargets() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 CNUT 100 - Anvil\nunit 0 AC 5 2\nunit 0 FI 2 2\nunit 0 FI 2 2\nunit 0 FI 2 2\nunit 1 DE 6 4\n");
        EDIEPlayer p = w.create(0);
        w.game_.playTurn();
        CUnit carrier = p.units_[0];
        CUnit fighter = p.units_[1];
        CUnit disbanded = p.units_[2];
        CUnit lost = p.units_[3];
        // After one turn the fighters are expected to have joined the project found by the
        // carrier's gid. The lost fighter's order must point at that project, and n_asgn is kept
        // so the test can see it drop by one.
        AProj guard = p.aproj_.find_proj(carrier.gid_);
        int assigned = guard.n_asgn;
        Assert.Equal(guard.pidx, p.aord_.readAOrd(lost.gid_).pidx);
        // Disbanding the fighter and then delivering its DOE must release its place in the guard
        // project.
        p.disbandUnit(lost.gid_);
        p.processEvent(new CGameEvent("DOE", lost.gid_), p.realLog_);
        Assert.Equal(assigned - 1, guard.n_asgn);
        // Both remaining fighters get ARD_MOVEUNI orders aimed at the carrier, written straight
        // into storage so the test controls what they hold.
        foreach (CUnit f in new CUnit[] { fighter, disbanded }) {
            AOrd toCarrier = new AOrd(f.gid_);
            toCarrier.otype_ = AIOrderType.ARD_MOVEUNI;
            toCarrier.tord.ugid_ = carrier.gid_;
            p.aord_.storage_.setOrder(f.gid_, toCarrier);
        }
        // Its own DOE comes after the carrier's.
        p.disbandUnit(disbanded.gid_);
        // The carrier gets its own explore order and a place in the unit queue. Its DOE then has
        // an order, a queue entry and a project to clear.
        AOrd own = new AOrd(carrier.gid_);
        own.otype_ = AIOrderType.ARD_EXPLORE;
        p.aord_.storage_.setOrder(carrier.gid_, own);
        p.queueManager_.unitDeque_.Add(carrier);
        p.processEvent(new CGameEvent("DOE", carrier.gid_), p.realLog_);
        // After the carrier's DOE its order is gone, the fighter that pointed at it is reset to
        // ARD_NONE, and it has left the queue and its project. Assert.Same compares the order type
        // by reference.
        Assert.Null(p.aord_.storage_.getAOrdNoAdd(carrier.gid_));
        Assert.Same(AIOrderType.ARD_NONE, p.aord_.storage_.getAOrdNoAdd(fighter.gid_).otype_);
        Assert.False(p.queueManager_.inQueue(carrier));
        Assert.Null(p.aproj_.find_proj(carrier.gid_));
    }

    [Fact]
    public void HoldingTurn_acknowledgedThenResumedWithTheReviewDue() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 CNUT 100 - Anvil\ncity -1 3 3 CNUT 100 - Fallow\nunit 0 IN 2 2\n");
        EDIEPlayer p = w.create(0);
        // Seat.holdRequested counts polls and grants the hold once the count reaches the hold
        // poll. ackHold then resets that poll to 0, so the seat is asked to hold only once in the
        // turn.
        w.game_.holdAt(1, 1);
        w.game_.playTurn();
        // The hold is acknowledged at progress 100 and the turn is then resumed. By its end the
        // strategy review must be done and Fallow must have a project.
        Assert.Contains("Blue: hold acknowledged at progress 100", w.account());
        Assert.Contains("Blue: the game resumes the held turn", w.account());
        Assert.False(p.stratReview_);
        Assert.NotNull(p.aproj_.find_cproj(w.game_.cityAt(3, 3).gid_));
    }

    [Fact]
    public void Progress_reachesTheEndOfTheTurn() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 CNUT 100 - Anvil\nunit 0 IN 2 2\n");
        w.create(0);
        // Seat.setProgress only stores the latest value, so 9000 is the last progress the player
        // reports in a full turn.
        Assert.Equal(0u, w.game_.seats_[0].progress_);
        w.game_.playTurn();
        Assert.Equal(9000u, w.game_.seats_[0].progress_);
    }

    [Fact]
    public void TalkSmack_tauntsGoToTheHumanOnlyWithTheOption() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 CNUT 100 - Anvil\ncity 1 9 2 CNUT 100 - Harrow\n");
        // Only seat 0 gets TSMACK true. Both players run their own playTurn for turns 100 to 159,
        // without the game's turn loop.
        EDIEPlayer smacker = w.create(0, w.hints("TSMACK", "true"));
        EDIEPlayer quiet = w.create(1);
        for (int t = 100; t < 160; t++) {
            smacker.playTurn(t);
            quiet.playTurn(t);
        }
        // The taunts collect in the human seat's messages_. Each must come from Blue, and none may
        // repeat, because IndexOf finds the first copy. Seat 1 must receive nothing.
        List<string> got = w.game_.seats_[2].messages_;
        Assert.True(got.Count >= 3);
        for (int i = 0; i < got.Count; i++) {
            Assert.StartsWith("Blue: ", got[i]);
            Assert.Equal(i, got.IndexOf(got[i]));
        }
        Assert.Empty(w.game_.seats_[1].messages_);
    }

    [Fact]
    public void DrainImmunity_askedOnCreationAndOnReload() {
        // With drain 250, Seat.drainWeight gives the other player 250, but 0 to the player whose
        // seat has immune_ set.
        TestWorld w = new TestWorld("set EEUNITS\ndrain 250\n" + SEATS + TestWorld.MAP + "city 0 2 2 CNUT 100 - Anvil\ncity 1 9 2 CNUT 100 - Harrow\n");
        EDIEPlayer immune = w.create(0, w.hints(AIPlayerData.IMMUNE, "true"));
        EDIEPlayer other = w.create(1);
        w.game_.playTurn();
        Assert.Equal(0, immune.rdWeight_);
        Assert.Equal(250, other.rdWeight_);
        string save = Path.Combine(w.dir_, "save.xml");
        w.game_.save(save);
        // immune_ is cleared by hand before the reload, so seeing it true again shows the reloaded
        // player asked for immunity once more. Seat 1 must stay false.
        w.game_.seats_[0].immune_ = false;
        w.game_.reload(save, w.factory_, w.dir_, 0);
        Assert.True(w.game_.seats_[0].immune_);
        Assert.False(w.game_.seats_[1].immune_);
    }

    [Fact]
    public void SaveAndReload_playerComesBackAndPlaysOn() {
        TestWorld w = new TestWorld(EE + "city 0 2 2 IN 100 - Anvil\ncity -1 3 4 CNUT 100 - Fallow\ncity 1 9 2 IN 100 - Harrow\n"
            + "unit 0 IN 2 2\nunit 0 TR 5 2\nunit 1 IN 9 2\nunit 1 FI 9 2\n");
        w.create(0);
        w.create(1);
        // Three turns build up state. The snapshots taken before the save must match those after
        // the reload exactly, and one more turn must bring the turn count to 4.
        for (int t = 0; t < 3; t++) w.game_.playTurn();
        string before = snapshot(w.player(0)) + snapshot(w.player(1));
        string save = Path.Combine(w.dir_, "save.xml");
        w.game_.save(save);
        w.game_.reload(save, w.factory_, w.dir_, 0);
        Assert.Equal(before, snapshot(w.player(0)) + snapshot(w.player(1)));
        w.game_.playTurn();
        Assert.Equal(4, w.player(0).curturn_);
    }

    /// <summary>
    /// What a saved player must bring back: its figures, hates, interests, ratios, city data,
    /// orders and projects.
    /// </summary>
    private static string snapshot(EDIEPlayer p) {
        // Fields are joined with spaces in a fixed order. Any value that does not survive the
        // reload, or any change in the order of cities, orders or projects, changes the string.
        string s = p.pname_ + " " + p.curturn_ + " " + p.agres + " " + p.bival + " " + p.s_uratio + " " + p.dumb_out + " " + p.stratReview_;
        for (int i = 0; i < p.hate.Length; i++) s += " h" + p.hate[i] + " i" + p.ival[i];
        foreach (string t in p.uratio.getKeys()) s += " " + t + p.uratio.valueOf(t);
        // For each city: its gid, the two f counters, both threat figures and e.t_bomb.
        foreach (ACDat d in p.cdat_.cdat.Values)
            s += " c" + d.gid_ + ":" + d.f.n_ar_load + "," + d.f.n_tr_wait + "," + d.f.threat.fl + "," + d.f.threat.el + "," + d.e.t_bomb;
        // Orders in walk order, each with its type text, project index, target city, target unit
        // and location.
        foreach (AOrd o in p.aord_.storage_.getListForWalk())
            s += " o" + o.gid_ + ":" + o.otype_.desc_ + "," + o.pidx + "," + o.tord.cgid_ + "," + o.tord.ugid_ + "," + o.tord.loc;
        // Projects in vector order, each with its index, type, value, tnum, assigned count and
        // n_break.
        foreach (AProj a in p.aproj_.projVec) s += " p" + a.pidx + ":" + a.type + "," + a.value + "," + a.tnum + "," + a.n_asgn + "," + a.n_break;
        return s + "\n";
    }
}
