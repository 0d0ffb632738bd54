/*
 * Drives the AI through small scripted worlds. Each test builds a TestWorld from a text script:
 * rule set, exploration, drain, seed, seats, the shared map, then city and unit lines. It then
 * creates the AI player for seat 0 and either plays whole turns or calls a single AI step
 * directly. Finally it asserts on the player's own state or on the game's account text. The
 * private helpers build the script prefix, run the production choice for one city, and store a
 * move order so that one order step can be run without a full turn.
 */
using System.Collections.Generic;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.newengine;
using com.zennedex.empire.newengine.ai.edie;
using Xunit;

/// <summary>
/// The rules the jobs rest on.
/// </summary>
public class RuleTests {
    /// <summary>
    /// Three seats: two AI players and one human. Seat 0 (Blue) is the one every test hands to
    /// create(0).
    /// </summary>
    private const string SEATS = "seat AI Blue\nseat AI Red\nseat HUMAN Green\n";

    /// <summary>
    /// Every script shares the same fixed seed and turns exploration on. TestWorld.MAP comes before
    /// the test's own lines, so their city and unit coordinates refer to that map.
    /// </summary>
    private static TestWorld world(string set, int drain, string seats, string lines) {
        return new TestWorld("set " + set + "\nexploration on\ndrain " + drain + "\nseed 5\n" + seats + TestWorld.MAP + lines);
    }

    [Fact]
    public void LeaderPool_handsOutNoNameTwiceUntilEmpty() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 - Anvil\n");
        HashSet<string> names = new HashSet<string>();
        // HashSet.Add returns false on a duplicate, so this fails at the first repeated leader
        // name among the first 47 players created.
        for (int i = 0; i < 47; i++) Assert.True(names.Add(w.create(0).pname_));
        // The 48th name must be one already handed out, which shows the pool refills once it is
        // empty.
        Assert.Contains(w.create(0).pname_, names);
    }

    [Fact]
    public void Review_hateAndInterestWithTwoAndThreeSeats() {
        TestWorld three = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 - Anvil\ncity 1 9 2 CNUT 100 - Harrow\ncity 2 9 4 CNUT 100 - Keswick\n");
        EDIEPlayer p = three.create(0);
        // A single turn is enough for the review to set hate and interest.
        three.game_.playTurn();
        Assert.Equal(EDIEPlayer.MIN_HATE, p.hate[1]);
        // The other AI seat's interest drops by 10 but never below 2. A bival of 15 gives 5; a
        // bival of 11 gives max(2, 1) = 2.
        Assert.Equal(System.Math.Max(2, p.bival - 10), p.ival[1]);
        // The human seat is left at zero hate and the base interest.
        Assert.Equal(0, p.hate[2]);
        Assert.Equal(p.bival, p.ival[2]);

        TestWorld two = world("EEUNITS", 80, "seat AI Blue\nseat HUMAN Green\n", "city 0 2 2 CNUT 100 - Anvil\ncity 1 9 2 CNUT 100 - Keswick\n");
        EDIEPlayer q = two.create(0);
        two.game_.playTurn();
        // With only two seats the sole opponent is the human at index 1, and it keeps zero hate
        // and the base interest.
        Assert.Equal(0, q.hate[1]);
        Assert.Equal(q.bival, q.ival[1]);
    }

    [Fact]
    public void Production_forcesAircraftAndTransport() {
        TestWorld aircraft = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 FI Anvil\n");
        // A city already building FI is expected to stay on FI. Under EBUNITS the city at 1,1 is
        // expected to be switched to TR.
        Assert.Equal("FI", setAprod(aircraft, 2, 2));
        TestWorld transport = world("EBUNITS", 80, SEATS, "city 0 1 1 CNUT 100 - Anvil\n");
        Assert.Equal("TR", setAprod(transport, 1, 1));
    }

    /// <summary>
    /// Runs set_aprod for the city at x,y, passing the city's entry from cdat_, and reports what
    /// the city is then producing.
    /// </summary>
    private static string setAprod(TestWorld w, int x, int y) {
        EDIEPlayer p = w.create(0);
        CProducerUnit city = w.game_.cityAt(x, y);
        p.prod_.set_aprod(city, p.cdat_.get(city.gid_));
        return city.producing_;
    }

    [Fact]
    public void UnitQueue_loadedTransportsFirstEmptyOnesLastBasesNever() {
        // The second TR shares square 5,2 with an IN, and hasLoad marks it with "+" in the result.
        // The expected order puts the loaded transport first, the empty one last, and leaves the
        // AB out entirely.
        TestWorld w = world("EEUNITS", 80, SEATS, "unit 0 TR 5 1\nunit 0 AB 2 2\nunit 0 TR 5 2\nunit 0 IN 5 2\nunit 0 FI 2 2\n");
        EDIEPlayer p = w.create(0);
        p.queueManager_.buildUnitQueue();
        List<string> order = new List<string>();
        foreach (CUnit u in p.queueManager_.unitDeque_) order.Add(u.utype_ + (u.hasLoad() ? "+" : ""));
        Assert.Equal(new List<string> { "TR+", "IN", "FI", "TR" }, order);
    }

    [Fact]
    public void Projects_protectValueBreakAndCostPastTheBreak() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 - Anvil\n");
        EDIEPlayer p = w.create(0);
        CProducerUnit city = w.game_.cityAt(2, 2);
        // The threat fields are set by hand before calc_proj, so the project's value depends only
        // on them and rpad.
        Threat t = p.cdat_.get(city.gid_).f.threat;
        t.fl = 8;
        t.el = 12;
        t.es = 4;
        p.aproj_.calc_proj(AProj.P_PROTECT, city.getLoc(), city);
        AProj proj = p.aproj_.find_cproj(city.gid_);
        // The value is 100 minus es plus el plus rpad/16. With rpad 32 that gives 100 - 4 + 12 + 2
        // = 110.
        Assert.Equal(100 - 4 + 12 + proj.rpad / 16, proj.value);
        Assert.Equal(4, proj.n_break);
        int plain = p.utmaps_.up_value[AProj.P_PROTECT].valueOf("AR");
        proj.n_asgn = 4;
        // At n_asgn equal to n_break (4), adding an AR is worth its plain protect value.
        Assert.Equal(plain, p.aproj_.value_add_unit(proj, "AR"));
        proj.n_asgn = 6;
        // Once n_asgn is past the break (6 > 4), the same AR is expected to cost four times the
        // plain value.
        Assert.Equal(plain * 4, p.aproj_.value_add_unit(proj, "AR"));
    }

    [Fact]
    public void Projects_cityTakenKeepsOnlyItsProtectProject() {
        // Fallow starts unowned (-1) next to Blue's army at 2,2. The enemy fighter at 9,2 supplies
        // a threat.
        TestWorld w = world("EEUNITS", 80, SEATS, "city -1 3 2 CNUT 100 - Fallow\nunit 0 IN 2 2\ncity 1 9 2 CNUT 100 - Harrow\nunit 1 FI 9 2\n");
        EDIEPlayer p = w.create(0);
        CProducerUnit fallow = w.game_.cityAt(3, 2);
        for (int t = 0; t < 3; t++) w.game_.playTurn();
        // The city must have changed hands within three turns before its projects are checked.
        Assert.Equal(0, fallow.owner_);
        List<AProj> named = new List<AProj>();
        foreach (AProj a in p.aproj_.projVec) {
            // Projects are matched to the city by tnum holding its gid_.
            if (a.tnum == fallow.gid_) named.Add(a);
        }
        Assert.Single(named);
        Assert.Equal(AProj.P_PROTECT, named[0].type);
    }

    [Fact]
    public void Projects_aUnitChangingProjectStoresAndFollowsTheNewOne() {
        // The enemy fighter threatens Anvil, so it has a protect project; Fallow a capture one.
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 3 3 CNUT 100 - Anvil\ncity -1 4 4 CNUT 100 - Fallow\n"
            + "city 1 9 2 CNUT 100 - Harrow\nunit 1 FI 9 2\nunit 0 IN 1 1\n");
        EDIEPlayer p = w.create(0);
        w.game_.playTurn();
        CUnit army = p.units_[0];
        AProj held = p.aproj_.getProj(p.aord_.readAOrd(army.gid_).pidx);
        AProj other = p.aproj_.projVec[0] == held ? p.aproj_.projVec[1] : p.aproj_.projVec[0];
        int otherAssigned = other.n_asgn;
        // Making the held project worthless is what pushes do_aorder to move the army onto the
        // other project.
        held.value = -1000;
        p.aord_.do_aorder(army);
        AOrd stored = p.aord_.readAOrd(army.gid_);
        Assert.Equal(other.pidx, stored.pidx);
        Assert.NotSame(AIOrderType.ARD_NONE, stored.otype_);
        // The old project's assignment count must fall back to 0 and the new one must rise by one,
        // so the counts follow the unit.
        Assert.Equal(0, held.n_asgn);
        Assert.Equal(otherAssigned + 1, other.n_asgn);
    }

    [Fact]
    public void OrderStorage_keepsItsThreeViewsTogether() {
        AOrdStorage s = new AOrdStorage();
        // locate_aorder creates an order for an unknown gid, and that order starts in the ARD_NONE
        // list.
        AOrd a = s.locate_aorder(7);
        Assert.Contains(a, s.getOrderList(AIOrderType.ARD_NONE));
        AOrd explore = new AOrd(7);
        explore.otype_ = AIOrderType.ARD_EXPLORE;
        // setOrder returns the stored object rather than the argument, and moves it from the old
        // type list to the new one.
        Assert.Same(a, s.setOrder(7, explore));
        Assert.DoesNotContain(a, s.getOrderList(AIOrderType.ARD_NONE));
        Assert.Contains(a, s.getOrderList(AIOrderType.ARD_EXPLORE));
        // getExplorers hands back a copy holding the same gid, not the stored order.
        AOrd copy = s.getExplorers()[0];
        Assert.NotSame(a, copy);
        Assert.Equal(7u, copy.gid_);
        // One removal must clear all three views: the gid lookup, the walk list and the type list.
        s.removeAOrd(a);
        Assert.Null(s.getAOrdNoAdd(7));
        Assert.Empty(s.getListForWalk());
        Assert.Empty(s.getOrderList(AIOrderType.ARD_EXPLORE));
    }

    [Fact]
    public void Hold_afterTheProductionReviewReviewsTheSameCitiesOnResume() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 2 2 IN 100 - Anvil\nunit 0 IN 2 2\n");
        EDIEPlayer p = w.create(0);
        w.game_.playTurn();
        Seat seat = w.game_.seats_[0];
        uint anvil = w.game_.cityAt(2, 2).gid_;
        List<CProductionReportData> reports = new List<CProductionReportData>();
        reports.Add(new CProductionReportData("PC", anvil));
        // A start-turn event carrying a production report for Anvil is queued so that the next
        // turn includes a production review.
        seat.events_.Add(new CStartTurn(reports));
        seat.beginTurn(3);
        // The seat is expected to stop held at progress 1500, with Anvil waiting in prodReview_.
        p.playTurn(2);
        Assert.True(seat.held_);
        Assert.Equal(1500u, seat.progress_);
        Assert.Equal(new List<uint> { anvil }, p.prodReview_);
        // After resuming, the same city list is consumed and progress reaches 9000.
        seat.beginTurn(0);
        p.playTurn(2);
        Assert.Empty(p.prodReview_);
        Assert.Equal(9000u, seat.progress_);
    }

    [Fact]
    public void OverProduction_disbandsAUnitOnceFiveCitiesAreHeld() {
        // The enemy fighter threatens the cities, so the armies join a protect project; only
        // orders with a project outlive the review and can be picked for disbanding.
        TestWorld w = world("EEUNITS", 300, SEATS, "city 0 1 1 CNUT 100 - A\ncity 0 4 1 CNUT 100 - B\ncity 0 1 4 CNUT 100 - C\n"
            + "city 0 4 4 CNUT 100 - D\ncity 0 2 2 CNUT 100 - E\ncity 1 9 2 CNUT 100 - H\n"
            + "unit 0 IN 2 3\nunit 0 IN 3 3\nunit 0 TR 4 1\nunit 1 FI 9 2\n");
        w.create(0);
        w.game_.playTurn();
        w.game_.playTurn();
        // The account text is the only check that some unit was disbanded.
        Assert.Contains(" is disbanded at ", w.account());
    }

    [Fact]
    public void Transport_waitingInACityLoadsTheArmiesThere() {
        // Two armies and a transport all start inside Anvil.
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 4 2 CNUT 100 - Anvil\nunit 0 IN 4 2\nunit 0 IN 4 2\nunit 0 TR 4 2\n");
        w.create(0);
        w.game_.playTurn();
        Assert.Contains("Blue: TR#", w.account());
        Assert.Contains(" loads 2 land units in Anvil", w.account());
    }

    [Fact]
    public void CoastPickup_withoutExploringAnIdleArmyIsFetchedByOneTransport() {
        // An inland city, so no port calls the army to load; near enough that it builds no base.
        TestWorld w = new TestWorld("set EEUNITS\nexploration off\ndrain 80\nseed 5\n" + SEATS + "map 9 7\nrow SSSSSSSSS\n"
            + "row SLLLLLSSS\nrow SLLLLLSSS\nrow SLLLLLSSS\nrow SLLLLLSSS\nrow SLLLLLSSS\nrow SSSSSSSSS\n"
            + "city 0 3 3 CNUT 100 - Anvil\nunit 0 IN 1 5\nunit 0 TR 7 3\nunit 0 TR 7 4\n");
        EDIEPlayer p = w.create(0);
        CUnit army = p.units_[0];
        CUnit transport = p.units_[1];
        w.game_.playTurn();
        Assert.Same(AIOrderType.ARD_AR_COAST, p.aord_.readAOrd(army.gid_).otype_);
        Assert.Same(AIOrderType.ARD_TR_COAST, p.aord_.readAOrd(transport.gid_).otype_);
        // Only one of the two transports may take the coast order.
        Assert.NotSame(AIOrderType.ARD_TR_COAST, p.aord_.readAOrd(p.units_[2].gid_).otype_);
        // Plays up to four more turns, stopping early once the army has a host.
        for (int t = 0; t < 4 && army.host_ == 0; t++) w.game_.playTurn();
        Assert.Equal(transport.gid_, army.host_);
    }

    [Fact]
    public void Transport_nextToTheLandingSquareHandsItsCargoOver() {
        // The air base next to Fallow makes it known; the landing square is on the coast near it.
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 - Anvil\ncity -1 9 2 CNUT 100 - Fallow\nunit 0 AB 8 3\n"
            + "unit 0 TR 5 2\nunit 0 IN 5 2\nunit 0 IN 5 2\n");
        EDIEPlayer p = w.create(0);
        CUnit transport = p.units_[1];
        CUnit army = p.units_[2];
        w.game_.playTurn();
        AOrd invasion = p.aord_.readAOrd(transport.gid_);
        Assert.Same(AIOrderType.ARD_TR_TGT, invasion.otype_);
        // The invasion transport must end one square from the landing square, with the army
        // already standing on it.
        Assert.Equal(1, p.mapUtil_.getLocRange(transport.getLoc(), invasion.tord.trt.iloc));
        Assert.True(army.getLoc().areEqual(invasion.tord.trt.iloc));
        // A specific account message must not appear during the handover.
        Assert.DoesNotContain("MI2 NP", w.account());
    }

    [Fact]
    public void Bomber_attacksACityHeldByOneBattleship() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 3 3 CNUT 100 - Anvil\ncity 2 4 4 BB 100 - Keswick\nunit 0 BO 3 3\nunit 2 BB 4 4\n");
        EDIEPlayer p = w.create(0);
        CUnit bomber = p.units_[0];
        // Four turns give the bomber time to reach Keswick and attack.
        for (int t = 0; t < 4; t++) w.game_.playTurn();
        Assert.Contains("Blue: fight: " + bomber + " attacks Green BB#", w.account());
    }

    [Fact]
    public void Tactical_aShipMovesAwayFromTheBattleshipNorthOfIt() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 2 2 CNUT 100 - Anvil\nunit 0 DE 5 2\nunit 2 BB 5 1\n");
        EDIEPlayer p = w.create(0);
        CUnit destroyer = p.units_[0];
        w.game_.playTurn();
        // The destroyer starts at 5,2 with the battleship at 5,1 and is expected to step south to
        // 5,3.
        Assert.True(destroyer.getLoc().areEqual(new CLoc(5, 3)));
    }

    [Fact]
    public void Tactical_aFighterLowOnFuelTurnsTowardsHome() {
        // Eight squares from Anvil with a turn of fuel and a move left, ordered further away.
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 10 2 CNUT 100 - Anvil\nunit 0 FI 2 2\n");
        EDIEPlayer p = w.create(0);
        CUnit fighter = p.units_[0];
        orderMove(p, fighter, new CLoc(0, 2));
        // One remaining move with rmvr_ and rmvs_ both at 1 leaves the fighter a single step.
        fighter.rmvr_ = 1;
        fighter.rmvs_ = 1;
        p.aord_.do_aorder(fighter);
        // Stepping from x 2 to x 3 means it turned east towards Anvil instead of west to the
        // ordered square.
        Assert.Equal(3, fighter.getLoc().x);
    }

    [Fact]
    public void MorphOnAMove_putsTheUnitOnHold() {
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 4 2 CNUT 100 - Anvil\nunit 0 SS 6 2\n");
        EDIEPlayer p = w.create(0);
        CUnit sub = p.units_[0];
        // Ordering the submarine into Anvil is expected to change its type to SU and leave it on
        // an HM order.
        orderMove(p, sub, w.game_.cityAt(4, 2).getLoc());
        p.aord_.do_aorder(sub);
        Assert.Equal("SU", sub.utype_);
        Assert.Equal("HM", sub.ord_.ordType_);
    }

    /// <summary>
    /// Writes an ARD_MOVELOC order straight into storage, so do_aorder acts on it without a turn's
    /// review first.
    /// </summary>
    private static void orderMove(EDIEPlayer p, CUnit unit, CLoc loc) {
        AOrd move = new AOrd(unit.gid_);
        move.otype_ = AIOrderType.ARD_MOVELOC;
        move.tord.loc.set(loc);
        p.aord_.storage_.setOrder(unit.gid_, move);
    }

    [Fact]
    public void Projects_aShipJoinsTheProtectionOfAThreatenedTransport() {
        // The enemy destroyer at 9,0 threatens the transport. The escort destroyer is expected to
        // join the transport's unit project.
        TestWorld w = world("EEUNITS", 80, SEATS, "city 0 1 1 CNUT 100 - Anvil\nunit 0 TR 6 3\nunit 0 DE 5 1\nunit 1 DE 9 0\n");
        EDIEPlayer p = w.create(0);
        CUnit transport = p.units_[0];
        CUnit escort = p.units_[1];
        w.game_.playTurn();
        AProj guard = p.aproj_.find_uproj(transport.gid_);
        Assert.NotNull(guard);
        Assert.Equal(guard.pidx, p.aord_.readAOrd(escort.gid_).pidx);
    }
}
