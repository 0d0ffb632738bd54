/*
 * Runs one computer player: it keeps per-player hate and interest values and per-unit-type build
 * weights, and delegates unit data, orders, projects, city production and the per-turn unit queue
 * to manager objects that each receive this player when constructed. Game events drive the state:
 * a game-start event fills the arrays and randomised build weights, a start-turn event flags a
 * strategy review and queues cities for production review, and a death event purges the unit from
 * every manager. runTurn then works through strategy, production, order checks and the unit queue,
 * polling events between stages and returning early when a hold is requested. The second
 * constructor rebuilds the player from an encoded buffer in the order encodeInternal writes it,
 * and aiRestored then has the managers verify their data.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.newengine.ai.edie;
using com.zennedex.empire.ai.edie;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.ai.common.cevent;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.game.player;
using System.Threading;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.game.proc;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.util;

namespace com.zennedex.empire.newengine.ai.edie {
    /// <summary>
    /// Holds the strategic state shared with its managers; each manager is built with a reference
    /// to this instance, so the field initialisation order in both constructors decides what
    /// already exists when a manager is created.
    /// </summary>
    public class EDIEPlayer : AIPlayerData
    {
        public readonly EDIEUnitTypeMaps utmaps_;
        public readonly ACDatManager cdat_;
        public readonly AOrdManager aord_;
        public readonly AProjManager aproj_;
        public readonly ProductionManager prod_;
        /// <summary>
        /// Number of queued units processed before the unit loop in runTurn sleeps 1 ms;
        /// proc_astrat also uses this value as the lowest armor percentage.
        /// </summary>
        public const int THROTTLE_LIMIT = 20;
        /// <summary>
        /// Hints chosen when the game was created; read for TALK_SMACK_ATTR and IMMUNE in both
        /// constructors and written out again by encodeInternal.
        /// </summary>
        private readonly CDLLHints hints_;
        public readonly UnitQueueManager queueManager_;
        /// <summary>
        /// Lowest hate proc_astrat gives a living player, used when we are crushing someone or when
        /// a human is in the game and the player is not human.
        /// </summary>
        public const int MIN_HATE = -10;
        /// <summary>
        /// Marks a dead player; once a slot holds this value proc_astrat skips it on every later
        /// review, so it is never raised again.
        /// </summary>
        public const int NO_HATE = -127;
        /// <summary>
        /// Radius passed to getUnitsInRange when eval_threat gathers nearby units.
        /// </summary>
        private const int THREAT_RANGE = 10;
        /// <summary>
        /// Largest search radius findCoastForTransport tries, radii 0 through 10 inclusive.
        /// </summary>
        private const int MX_SEARCH = 10;

        public readonly CSubLog elogger_ = null;   // edie's logger
        /// <summary>
        /// Reset to 0 at each strategy review, then set to the smallest beating ratio among human
        /// players we clearly outnumber in cities.
        /// </summary>
        public int dumb_out = 0;  // some anti global war function..we know we are beating some computers (if we can get to them!)
        /// <summary>
        /// Read from the TALK_SMACK_ATTR hint; when false runTurn never sends messages.
        /// </summary>
        private readonly bool talksSmack_ = false;
        /// <summary>
        /// True only when the query reports the "EEUNITS" unit set; set the same way in both
        /// constructors.
        /// </summary>
        public bool checkSubmerge_ = false;

        // stats.. on what as product, etc
        public int s_uratio = 0;     // total of the values in uratio
        /// <summary>
        /// Sum of two random draws made once at game start; it is saved and restored, and in this
        /// class it only feeds bival.
        /// </summary>
        public int agres = 0;  // agressiveness ... which should (somehow) effect how mad other computers are
        /// <summary>
        /// Base interest; proc_astrat sets each living player's ival to bival plus that player's
        /// hate, clamped to 2..30.
        /// </summary>
        public int bival = 0; // below hate this ival is a good one to use

        // weighted 'build this' value
        // [products,] the higher the number the better,, 0 means never,, relative to other stuff
        public readonly ADictStringInt uratio = new ADictStringInt();

        // values to use of passing
        public int[] hate = null;
        /// <summary>
        /// Per-player ratio of our city count to theirs plus one, rebuilt at each strategy review;
        /// allocated on first use with numPlayers_ slots.
        /// </summary>
        private int[] beating = null; // inits to 0
        public int[] ival = null;  // these get double duty, when you don't want to attack (GSE) 100% hate
 
        // priority list for both this turn and next.
        public readonly List<uint> prodReview_ = new List<uint>();
        /// <summary>
        /// Set by the start-turn event and cleared right after runTurn's strategy stage, so
        /// proc_astrat runs at most once per start-turn event; saved and restored with the game.
        /// </summary>
        public bool stratReview_ = false;
        /// <summary>
        /// Turn on which the next message is sent; -1 means none is scheduled yet.
        /// </summary>
        private int nextSmackTurn = -1;
        /// <summary>
        /// Lines not yet sent in the current cycle; refilled from smackLines_ when empty, so no
        /// line repeats until every line has been used.
        /// </summary>
        private List<String> smackers_ = null;
        /// <summary>
        /// Pool of taunt lines sent to human players when talksSmack_ is set.
        /// </summary>
        private readonly string[] smackLines_ = {"I am cutting through cities like a hot knife through butter!", 
                "Gift me a Battleship!",
                "For every city you gift me, I will be thankful in my heart.",
                "Show me what a nice human you are. Surrender",
                "Let me beat you. I have a quota to make.",
                "You are the reason they put instructions on shampoo.",
                "Every enemy I've met, I've annihilated.",
                "You're like school on Sunday. No Class.",
                "You're like a struggling doctor. No patients.",
                "If I had a dollar for every brain you don't have, I'd have ONE dollar.",
                "Keep practicing!",
                "Did you hear a bell ring? Because someone just got schooled!",
                "It's not rocket science.",
                "Why would you make a move like that? ",
                "Sun Tzu is rolling around somewhere right now.",
                "You will never be like MacArthur because you will never be back!",
                "Go hide in your bunker and wait for me.",
                "Do you really want me to thrash you again?",
                "Your units are really good at running away.",
                "Perhaps you need to give yourself a handicap advantage.",
                "That white flag to the right is calling your name!",
                "Well, Patton you ain't, that's for sure.",
                "How's it going? I just took city #150. ",
                "I have ten armor just about to pay you a visit.",
                "Why do your planes run out of fuel so much?",
                "I am going to beat you blindfolded.",
                "You're so bad I could beat you while I was sleeping.",
                "Stick to Checkers.",
                "You think you're better because you're human. I know I am better, my programming says so.",
                "If you ever do learn how to take a city, then maybe we will actually call it a game.",
                "I don't know about you, but every twenty cities I conquer I like to stretch.",
                "I'm hungry!",
                "Don't cheat, I am watching you!",
                "Are you one of those guys that likes to play the turn over?",
                "How many times must I beat you?",
                "The Hall of Fame should be praising me!",
                "If you play the game solo you stand a 50/50 chance of winning.",
                "You have a funny expression on your face when you move your units.",
                "Now I have you in a corner.",
                "Resign now. Then I will get my nap in.",
                "Let someone else take control.",
                "My brain counts faster than yours.",
                "Sheesh, Did you make these unit color choices?",
                "How many more units will you carelessly discard on the battlefield?",
                "Well, if its a whippin' you're a wantin'....",
                "I don't have to outrun the bear. I just have to outrun you.",
                "It would help to put armies in the transport.",
                "Your fighters like to crash.",
                "Your units like to lose.",
                "I am going to hack the next turn so you lose 8 battles in a row.",
                "Are your units so lazy that they won't go over the mountains?",
                "I hope those units in that Transport like to swim.",
                "Donut break! Get me coffee too.",
                "If you take another city, I may have to fight back.",
                "My units are taking a nap. Don't move for the next hour.",
                "Maybe we could have a peace accord while my forces move towards your cities.",
                "Was it somethign I said?",
                "How many ships do you really need to pull this off?",
                "I think it is past your bedtime.",
                "It is dark inside this machine!",
                "Never understimate the power of the AI.",
                "Remmeber to brush when this is done.",
                "What is that smell?",
                "Next game, I am going to get you.",
                "If you have nothing better to do, try to see howmany infantry you can put in one city.",
                "I like taking my turn. Press the end turn button now.",
                "I am going to play the warning cow bell to distract you.",
                "Do you want me to sing Nessun dorma? I am better than Pavarotti!",
                "Tiny Tim was a better fighter!",
                "Do you even know how to win?",
                "I think this game is over. Surrender and let's move on.",
                "Union rules state you must let me take three extra turns this time."
        };

        /// <summary>
        /// Builds a player for a new game: logger first so every later step can log, then the hints
        /// copy, then the managers, then the message and drain-immunity settings read from the
        /// hints.
        /// </summary>
        public  EDIEPlayer(int position, string pname, string logpath, string logname,
                   CDLLHints hints, AIEventInterfaceI aiEvent, AICommandInterfaceI command,
                    AIQueryI query, AICheatI cheat, int logLevel) : base(position, logpath, logname, aiEvent, command, query, cheat, logLevel)
        {
            // Sub-logger named after the player position, writing into the base class log.
            elogger_ = new CSubLog("EDIEPlayer:" + Convert.ToString(position), realLog_);
            elogger_.info("D Logger Log Open: " + logpath + " " + logname);
            elogger_.info(pname + " waking up");
            pname_ = pname;
            hints_ = hints.copy();  //need this for events..
            elogger_.info(pname_ + " waking up...");
            cdat_ = new ACDatManager(this);  //aidata..
            utmaps_ = new EDIEUnitTypeMaps(this);  // info for aidata
            elogger_.info(pname_ + " waking up...1...");
            aord_ = new AOrdManager(this);        // unit orders-missions
            elogger_.info(pname_ + " waking up...1...2...");
            aproj_ = new AProjManager(this);       // more orders
            elogger_.info(pname_ + " waking up...1...2...3...");
            prod_ = new ProductionManager(this);    // what to build in each city
            elogger_.info(pname_ + " waking up...1...2...3...4...");
            queueManager_ = new UnitQueueManager(this);
            elogger_.info(pname_ + " has been born!");

            // initialize phrases
            talksSmack_ = EncodeUtil.fromBoolString(hints_.hints_[TALK_SMACK_ATTR].getValue());

            // initialize immunities
            if (EncodeUtil.fromBoolString(hints_.hints_[IMMUNE].getValue()))
            {
                // The IMMUNE hint asks the cheat interface to make this position immune to drain.
                cheat_.immuneToDrain(position_);
            }

            // String equality here compares values, so this is true only for the exact key
            // "EEUNITS".
            checkSubmerge_ = "EEUNITS" == query_.unitSetKey();
        }

        // the ai's turn
        protected override void runTurn()
        {
            // periodically talk smack
            if (talksSmack_)
            {
                // Schedules the next message 5 turns plus a random draw away, using nextInt(60)
                // before turn 60 and nextInt(15) afterwards; for example turn 30 with a draw of 20
                // gives turn 55.
                if (nextSmackTurn < 0)
                    nextSmackTurn = curturn_ + 5 + (curturn_ < 60 ? random_.nextInt(60) : random_.nextInt(15));

                // Resetting to -1 makes the next runTurn schedule a new turn after this message is
                // sent.
                if (curturn_ >= nextSmackTurn)
                {
                    nextSmackTurn = -1;
                    // Refill when the list is new or every line has been used in this cycle.
                    if (smackers_ == null || smackers_.Count == 0)
                        smackers_ = new List<String>(smackLines_);
                    // The chosen line is removed so it cannot be picked again until the refill.
                    int smackLine = random_.nextInt(smackers_.Count);
                    String smack = smackers_[smackLine];
                    smackers_.RemoveAt(smackLine);
                    List<int> playersToSmackData = new List<int>();
                    // List indexes are used as player positions for sendMessage; only players
                    // reporting isEvilHuman receive the line.
                    for (int i = 0; i < players_.Count; i++)
                    {
                        if (players_[i].isEvilHuman())
                            playersToSmackData.Add(i);
                    }
                    foreach (int pos in playersToSmackData)
                    {
                        sendMessage(pos, smack);
                    }

                }
            }


            // Any exception in the turn is logged, a flyover unit is ejected if one is active, and
            // the exception is rethrown; the finally block logs the turn end on every path, early
            // returns included.
            try
            {
                elogger_.info("Starting turn");
                // Order permission is reset before any stage runs so each turn starts fresh.
                aord_.resetOrderOk();
				// Progress checkpoints rise through the turn: 100, 300, 1000, 1500, 2000, 4000,
				// 5000, 5500, a proportional span up to 9000 for the unit queue, then 9000.
				setProgress(100u);

                // look for events that are important.
                if(pollAllEvents())
                {
                    // pollAllEvents() is true if the executing turn should be held,
                    // so we tell the events we are holding the turn
                    ackHold();
                    // Returning here skips every later stage of this turn; the strategy flag and
                    // production list keep their values for the next run.
                    return;
                }
				   
                setProgress(300u);
                
				elogger_.info("EDIE:# " + position_ + " strat review");
                // Runs only after a start-turn event; the flag is cleared whether or not the
                // review ran.
                if (stratReview_)
                    proc_astrat();
                stratReview_ = false;
				
				setProgress(1000u);
				
                elogger_.info("EDIE:# " + position_ + " post strat");
                // Events are polled between every stage so a hold request can interrupt the turn
                // at the next stage boundary.
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }
				
				setProgress(1500u);
				
                elogger_.info("EDIE:# " + position_ + " prod review");
                // Each queued key is turned into a city and its manager data, and the production
                // manager decides what that city builds.
                for (int i = 0; i < prodReview_.Count; i++)
                {
                    CProducerUnit pcity = getCity(prodReview_[i]);
                    ACDat cdat = cdat_.get(pcity.gid_);
                    prod_.set_aprod(pcity, cdat);
                }
                elogger_.info("EDIE:# " + position_ + " post prod");

                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                setProgress(2000u);

                // Reached only when the poll after the production stage did not hold, so a held
                // turn reviews the same cities again next run.
                prodReview_.Clear();

                elogger_.info("EDIE:# " + position_ + " check orders");
                // Checks existing unit orders before production is reset and the unit queue is
                // built.
                aord_.checkOrders();
                elogger_.info("EDIE:# " + position_ + " post co");

                setProgress(4000u);

                elogger_.info("EDIE:# " + position_ + " aprod");
                prod_.reset_aprod();
                elogger_.info("EDIE:# " + position_ + " post aprod");
                setProgress(5000u);


                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                setProgress(5500u);
                // Logs the strategic values and unit and city counts once per turn before unit
                // processing.
                outputStats();
                elogger_.info("EDIE:# " + position_ + " uqueue");
                // Fills unitDeque_ with the units to move this turn.
                queueManager_.buildUnitQueue();

				// Queue size is captured before processing so the final log reports how many units
				// were queued.
				int qSize = queueManager_.unitDeque_.Count;
                int throttle = 0;
                // Path-walk counters are zeroed here and reported in the final log line after the
                // queue is done.
                aord_.cumVecTotals = 0;
                aord_.cumVecWalks = 0;

                uint initialSize = (uint) queueManager_.unitDeque_.Count;
                uint unitsCompleted = 0;
                // Each call processes one unit and returns false when the queue is empty; an
                // exception thrown by this call reaches the outer catch, not the inner one.
                while(queueManager_.processNextUnitInQueue())
                {
                	// if we approaching the end time, stop
                    setProgress(5500u + 3500u * unitsCompleted / initialSize);
                	unitsCompleted++;
                	
                    // An exception while polling or sleeping is logged and ends the unit loop,
                    // leaving remaining units unmoved, but the turn continues to the final poll.
                    try
                    {
                        if (pollAllEvents())
                        {
                            ackHold();
                            return;
                        }
                        // The counter passes the limit after 21 increments, so the loop sleeps 1
                        // ms once every 21 units.
                        throttle++;
                        if (throttle > THROTTLE_LIMIT)
                        {
                            throttle = 0;
                            Thread.Sleep(1);
                        }
                    }

                    catch (Exception ex)
                    {
                        elogger_.info(ex);
                        break;
                    }
                }
				
				setProgress(9000u);
				
                if (pollAllEvents())
                {
                    ackHold();
                    return;
                }

                elogger_.info("poset process units TURN DONE " + position_ + " TOTAL UNITS PROCESSED: " + qSize + " Walks : " + aord_.cumVecWalks + " totals " + aord_.cumVecTotals);
                elogger_.info("EDIE:# " + position_ + " uqueue end");

            }
            catch (Exception ex)
            {
                elogger_.info("Uncaught exception in turn");
                elogger_.info(ex);
                try
                {
                    // Ejecting the flyover sits in its own try so a failure there is logged
                    // without replacing the original exception.
                    if (foUnit_ != null)
                    {
                        ejectFlyover();
                    }
                }
                catch (Exception fx)
                {
                    elogger_.info(fx);
                }
                // Rethrows the original exception with its stack trace after cleanup.
                throw;
            }
            finally
            {
                elogger_.info("EDIE:#" + position_ + " ending turn " + curturn_);
            }
        }


        // output some information about ourselves
        private void outputStats()
        {
            // Single log line of the strategic values and current unit and city counts.
            elogger_.info("EDIE:# " + position_ + " stats: agres " + agres + " bival " + bival + " dumb_out " + dumb_out +
                " s_uratio " + s_uratio + " units " + units_.Count + " cities " + cities_.Count);
        }

        /// <summary>
        /// Scales value by 100 + a + b - per percent, with a and b each drawn by nextInt(per + 1);
        /// the two draws make results near value likelier. With value 200, per 5 and draws 1 and 4
        /// it gives 200*100/100 = 200; draws 5 and 5 give 200*105/100 = 210.
        /// </summary>
        public int muddle(int value, int per)  // +- per
        {
            return value * (100 + random_.nextInt(per + 1) + random_.nextInt(per + 1) - per) / 100;
        }

        // processes an incoming event..
        // we keep track of important events and return them in order with updateBefore..
        // note, the events come in as a group before start turn, then really only the
        // dead event and conquered event (for grab bags mostly) before the turn
        public override void processEvent(CGameEvent ge, CSubLog logger)
        {
            // The base class sees every event first, before the player reacts to the types it
            // cares about.
            base.processEvent(ge, logger);

            // Game start: sets up arrays and build weights unless a restore already supplied them.
            if (ge.type_ == "GSE")
            {
                if (hate != null) // we were run as an agent after the game started, not move-one
                {
                    elogger_.info("Arrays Already Initialized");
                }
                else
                {
                    elogger_.info("Arrays To Be Set");
                    // we were not, so we need to initialize all sorf of things
                    //global values
                    agres = random_.nextInt(50) + random_.nextInt(50);   // +-50 (triangular distribution)
                    // Integer division keeps bival small; agres 0 gives 5 + 5/10 = 5, and agres 49
                    // gives 5 + 54/10 = 10.
                    bival = 5 + (agres + 5) / 10;  // 5-10 according to agres

                    // One slot per player plus one more at index numPlayers_, which proc_astrat
                    // never updates.
                    hate = new int[numPlayers_ + 1];
                    ival = new int[numPlayers_ + 1];

                    int i;
                    // Every slot starts at hate 0 and interest bival, so proc_astrat's rules apply
                    // from the first review.
                    for (i = 0; i < numPlayers_ + 1; i++)
                    {
                        // Every player starts at 0, so the review's hate rule runs from the first
                        // review; NO_HATE is left for dead players.
                        hate[i] = 0;
                        ival[i] = bival;
                    }

                    ival[numPlayers_] = 10;  // indepedent nations high

                    s_uratio = 0;
                    // Every type from the query gets a weight: types missing from the base table
                    // or with weight 0 get 0, others get the base weight muddled by up to 5
                    // percent, and s_uratio accumulates the total.
                    List<string> utypesData = query_.getAllTypes();
                    foreach (String ut in utypesData)
                    {
                        if (utmaps_.b_uratio.ContainsKey(ut) && utmaps_.b_uratio.valueOf(ut) != 0)
                            uratio.SetValue(ut, muddle(utmaps_.b_uratio.valueOf(ut), 5));
                        else
                            uratio.SetValue(ut, 0);
                        s_uratio += uratio.valueOf(ut);
                    }
                }
            }
            else if(ge.type_ == "STE")
            {
                // Start of turn: request a strategy review and collect the cities to reconsider.
                elogger_.info("AI Starting turn: " + curturn_);
                stratReview_ = true;
                //  CONSIDER production list can be long
                // so to speed-up we consider changes only from the start of turn event
                CStartTurn sete = (CStartTurn)ge;
                // Only report types PC and EI add a city key; other report types are ignored.
                if (sete.prodData_ != null)
                {
                    foreach (CProductionReportData cpr in sete.prodData_)
                    {
                        if (cpr.rtype_ == "PC" || cpr.rtype_ == "EI")  // only present a list of cities, which is most of the time.
                            prodReview_.Add(cpr.pkey_);
                    }
                }
            }
            else if (ge.type_ == "DOE")
            {
                // A dead unit is removed from its project, its unit data, its order, the unit
                // queue and every order that targets it, so no manager keeps a reference to the
                // dead id.
                AProj apj = aproj_.find_proj(ge.gid_);
                if (apj != null)
                {
                    elogger_.info("Death event kill " + ge.gid_);
                    aproj_.kill_proj(apj);
                }
                cdat_.removeData(ge.gid_);
                aord_.remove_order(ge.gid_);       // may look too much like a hack but, we don't always care about unit death on turn unit is ordered.
                queueManager_.removeUnit(ge.gid_);
                aord_.removeAsTarget(ge.gid_);
            }
        }

        // turn over strategy reevaluation...
        // major global overview
        private void proc_astrat()
        {
            // Recomputed from scratch at every review.
            dumb_out = 0;
            // rethink our hates and value
            if (beating == null)
                beating = new int[numPlayers_];

            int i;
            // A human player gets a beating ratio only after turn 100, when we hold more than 5
            // cities and they hold fewer than we do; with 30 cities against their 4 the ratio is
            // 30/5 = 6, and dumb_out keeps the smallest such ratio.
            for (i = 0; i < numPlayers_; i++)
            {
                beating[i] = 0;
                if (players_[i].isEvilHuman() && curturn_ > 100 && cities_.Count > 5)
                {
                    if (cheat_.getCityCount(position_, i) < cities_.Count)
                    {
                        beating[i] = cities_.Count / (cheat_.getCityCount(position_, i) + 1);
                        if (dumb_out > 0)
                            dumb_out = Math.Min(dumb_out, beating[i]);
                        else
                            dumb_out = beating[i];
                    }
                }
            }

            // Hate rules for living players in games with more than two players: a beating ratio
            // over 1 sets MIN_HATE, a non-human player while any human plays loses 10 down to
            // MIN_HATE, and others move toward 0; a negative hate such as -10 jumps straight to 0
            // because of the Math.Max with 0. Two-player games keep hate at 0.
            for (i = 0; i < numPlayers_; i++)
            {
                CPlayer player = players_[i];
                if (!player.living_)
                {
                    hate[i] = NO_HATE;
                    continue;
                }

                if (hate[i] == NO_HATE)
                    continue;

                if (numPlayers_ > 2)
                {
                    if (beating[i] > 1)  // somebody is getting slaughtered
                        hate[i] = MIN_HATE;
                    else if (!player.isEvilHuman() && numHumans() > 0)
                        hate[i] = Math.Max(MIN_HATE, hate[i] - 10);
                    else
                        hate[i] = Math.Max(0, hate[i] - 1);
                }
                else
                    hate[i] = 0;

                // Interest is bival plus hate clamped to 2..30; bival 8 with hate -10 gives max(2,
                // min(30, -2)) = 2.
                ival[i] = Math.Max(2, Math.Min(30, bival + hate[i]));
            }

            // now we redo our product ratios
            // we build units based on the ratio to uratio!
            if (query_.unitSetKey() == "EAUNITS" || query_.unitSetKey() == "EEUNITS")
            {
                // The old IN and AR weights leave the sum before being replaced and the new ones
                // are added back, keeping s_uratio equal to the total of uratio.
                s_uratio -= uratio.valueOf("IN") + uratio.valueOf("AR"); // move the split armor/infantry around a bit
                // Armor share follows half of rdWeight_, clamped to 20..99 percent; rdWeight_ 60
                // gives 30, so AR becomes 60 and IN 140, and the pair always totals 200.
                int armorRatio = Math.Max(THROTTLE_LIMIT, Math.Min(99, rdWeight_ / 2));  //up to 99%, never less the 20% armor
                uratio.SetValue("AR", 200 * armorRatio / 100);  // base point,where (per value) units become worthy of building
                uratio.SetValue("IN", 200 - uratio.valueOf("AR"));
                s_uratio += uratio.valueOf("IN") + uratio.valueOf("AR");
            }

            // Managers recalculate after hate and weights change, in this order: city data, load
            // and wait, projects, then the overproduction check.
            cdat_.recalcCities();
            aord_.recalcLoadAndWait();
            aproj_.update_projs();
            aord_.overProductionCheck();
        }

        /// <summary>
        /// Sums distance-weighted danger from units near loc into friend and enemy land and sea
        /// scores, then scales each into a byte-sized value.
        /// </summary>
        public Threat eval_threat(CLoc loc)   // this is clearly an ace-tronic function 
        {
            Threat threat = new Threat();
            bool seaOk = false;
            bool landOk = false;

            // Terrain decides which scores ground and naval units may add to; air units add to
            // both regardless.
            string terrain = cheat_.getTerrainType(position_, loc).terrain_;
            if (isSea(terrain))
                seaOk = true;
            if (isLand(terrain))
                landOk = true;

            int enemyLandDangerFactor = 0;
            int friendLandDangerFactor = 0;
            int enemyShipDangerFactor = 0;
            int friendShipDangerFactor = 0;

            //get all unit type charactorizations withing range, note, don't care if we know what they are..
            List<CUnit> unitsInRange = cheat_.getUnitsInRange(position_, "L", loc, THREAT_RANGE);
            foreach (CUnit unit in unitsInRange)
            {
                // Units with owner -1 are ignored.
                if (unit.owner_ == -1)
                    continue;

                int unitThreat = 0;
                int dist = mapUtil_.getLocRange(loc, unit.getLoc());

                if (unit.entry_.lsaCode() == "L")
                {
                    // Land units that cannot move add nothing.
                    if (unit.entry_.mvs() == 0)
                        continue;

                    // A land unit carrying other units adds to enemy land danger without any path
                    // check, and only when it is not ours.
                    if (unit.cunits_.Count > 0)  // must be a transport
                    {
                        if (unit.owner_ != position_)
                        {
                            enemyLandDangerFactor += 11 - dist / 2;  // will threaten - maybe
                        }
                    }
                    else
                    {
                        // Other land units count only if loc is land and they have a path to it;
                        // at distance 6 armor adds 11 - 3 = 8 and other types add 11 - 6 = 5.
                        if (landOk && cheat_.is_path(position_, unit.getLoc(), loc, unit.entry_.lsaCode()))
                        {
                            if (unit.utype_ == "AR")
                                unitThreat = 11 - dist / 2;
                            else
                                unitThreat = Math.Max(0, 11 - dist);

                            if (unit.owner_ != position_)
                                enemyLandDangerFactor += unitThreat;
                            else
                                friendLandDangerFactor += unitThreat;
                        }
                    }
                }
                else if (unit.entry_.lsaCode() == "S")
                {
                    if (!seaOk)
                        continue;
                    // Ships count only for sea targets, using their table threat minus a third of
                    // the distance, never below 0; types missing from the table add 0.
                    unitThreat = Math.Max(0, utmaps_.threat_val.ContainsKey(unit.utype_) ? utmaps_.threat_val.valueOf(unit.utype_) - (dist / 3) : 0);

                    if (unit.owner_ != position_)
                        enemyShipDangerFactor += unitThreat;
                    else
                        friendShipDangerFactor += unitThreat;
                }
                else // must be air
                {
                    // Air threat drops by a quarter of the distance and adds equally to land and
                    // sea scores.
                    unitThreat = Math.Max(0, utmaps_.threat_val.ContainsKey(unit.utype_) ? utmaps_.threat_val.valueOf(unit.utype_) - (dist / 4) : 0);

                    if (unit.owner_ != position_)
                    {
                        enemyShipDangerFactor += unitThreat;
                        enemyLandDangerFactor += unitThreat;
                    }
                    else
                    {
                        friendShipDangerFactor += unitThreat;
                        friendLandDangerFactor += unitThreat;
                    }
                }
            }
            // Adding 4 before dividing by 5 rounds up, so 12 becomes 16/5 = 3; each result is
            // clamped to 0..255.
            threat.fl = Math.Min(255, Math.Max(0, (friendLandDangerFactor + 4) / 5));  // range 0-125 values/5 (+4 to round up)
            threat.fs = Math.Min(255, Math.Max(0, (friendShipDangerFactor + 4) / 5));  // range 0-125 values/5
            threat.el = Math.Min(255, Math.Max(0, (enemyLandDangerFactor + 4) / 5));  // range 0-125 values/5
            threat.es = Math.Min(255, Math.Max(0, (enemyShipDangerFactor + 4) / 5));  // range 0-125 values/5
            return threat;
        }

        // general value of a unit (in production points) .. in fact, very very close to production value, but a little more
        // if it has more than 0 production value or is an enemy nearby, in addition to being indanger, deadly
        public int value_of_unit(CUnit uptr)
        {
            // Starting value 10 stays only for "AB"; every other type gets a production-based
            // value.
            int value = 10;

            if (uptr.utype_ != "AB" && uptr.utype_ != "TR")
            {
                // Production cost is read through the "CI" unit query for every type other than AB
                // and TR.
                UnitQueryI uq = query_.unitQuery("CI");  // ask the client for info
                value = uq.initProduce(uptr.utype_);
            }

            // TR gets a fixed value of 2500 instead of its production cost.
            if (uptr.utype_ == "TR")
                value = 2500;

            // carried values
            int cindex = uptr.cunits_.Count;
            // Each carried unit adds 8.
            value += cindex * 8;

            CLoc ourLoc = uptr.getLoc();

            // Only units we do not own gain proximity value.
            if (uptr.owner_ != position_)
            {
                // enemy.. someone to capture.  how near is it to us?
                int speed = uptr.entry_.mvs();
                // Capturing units and transports gain (3 - turns) * 8 for each of our cities they
                // can reach within 2 turns; range 7 at speed 3 is 2 turns and adds 8, range 2 is 0
                // turns and adds 24. The speed check avoids dividing by zero for immobile units.
                if (uptr.entry_.canCityCapture() || uptr.utype_ == "TR")
                {
                    // capture city or troop transport of someone... lets find out how far we are from our nearist city, if that close, add value
                    for (int i = 0; i < cities_.Count; i++)
                    {
                        CProducerUnit mcity = cities_[i];
                        if (speed > 0 && mcity.owner_ == position_)
                        {
                            int turnsToReach = mapUtil_.getLocRange(ourLoc, mcity.getLoc()) / speed;
                            if (turnsToReach <= 2)
                                value += (3 - turnsToReach) * 8;
                        }
                    }
                }
                else
                {
                    // just an enemy army...how close are we to a something he would like to take
                    for (int i = 0; i < units_.Count; i++)
                    {
                        CUnit aiunit = units_[i];
                        if (utmaps_.isRunaway(aiunit))
                        {
                            // Here the raw map range is used, not divided by speed; each unit for
                            // which isRunaway holds within range 2 adds (3 - range) * 4.
                            int turnsToReach = mapUtil_.getLocRange(ourLoc, aiunit.getLoc());
                            if (turnsToReach <= 2)  // close
                            {
                                value += (3 - turnsToReach) * 4;  //closeness matters
                            }
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Sums the portage of every carried unit; returns 0 for an empty unit and throws when a
        /// carried id does not resolve to a unit.
        /// </summary>
        public int getLoad(CUnit aiunit)
        {
            int load = 0;
            if (aiunit.cunits_.Count > 0)
            {
                // find our load up
                for (int i = 0; i < aiunit.cunits_.Count; i++)
                {
                    CUnit punit = getUnit(aiunit.cunits_[i]);
                    if (punit == null)
                        throw new Exception("Null Child:" + aiunit.cunits_[i]);
                    load += punit.entry_.portage();
                }
            }
            return load;
        }

        /// <summary>
        /// Searches outward from loc, radius 0 first, for a land tile next to the sea from which
        /// loc can be reached for the given movement code; returns that tile and its first adjacent
        /// sea tile, or a pair of nulls when none exists within MX_SEARCH.
        /// </summary>
        public KeyValuePair<CLoc, CLoc> findCoastForTransport(CLoc loc, string lsacode)
        {
            for (int search = 0; search <= MX_SEARCH; search++)   //look up to 10 away
            {
                List<CLoc> slocs = map_.getLocsToCheck(loc, search, true);
                int index = slocs.Count;
                // Each radius's list is scanned from its last element backwards.
                while (index-- > 0)
                {
                    CLoc embarkLoc = slocs[index];
                    if (isSea(map_.getMapLocation(embarkLoc.x, embarkLoc.y)))
                        continue;  // circle radius's include open water
                    if (map_.next2Sea(embarkLoc) && cheat_.is_path(position_, embarkLoc, loc, lsacode))
                    {
                        List<CLoc> seaCheck = map_.getAdjacentSeaLocs(embarkLoc);
                        if (seaCheck.Count > 0)
                        {
                            return new KeyValuePair<CLoc, CLoc>(embarkLoc, seaCheck[0]);
                        }
                    }
                }
            }
            return new KeyValuePair<CLoc, CLoc>(null, null);
        }

        /// <summary>
        /// Returns the first location in the list for radius r whose map entry is "B", or null when
        /// none matches.
        /// </summary>
        public CLoc find_explore_loc(CUnit aiunit, int r)
        {
            // find a close sector that is known unload to us that we have not been to
            List<CLoc> locs = map_.getLocsToCheck(aiunit.getLoc(), r, false);
            for (int j = 0; j < locs.Count; j++)
            {
                CLoc chkmap = locs[j];
                if (map_.getMapLocation(chkmap.x, chkmap.y) == "B")
                    return chkmap;
            }
            return null;
        }

        // get the actual value and count of enemy units in a city
        public KeyValuePair<int, int> getEnemyValueInCity(CLoc loc)
        {
            int value = 0;
            int total = 0;

            // Looks up the city at loc through the cheat interface, so the count and value are the
            // actual ones.
            CProducerUnit city = cheat_.getCityByLocation(position_, loc);
            if (city != null && city.cunits_.Count > 0)
            {
                total = city.cunits_.Count;
                for (int i = 0; i < total; i++)
                {
                    CUnit unit = getUnitById(city.cunits_[i], true);
                    value += city.entry_.initProduce(unit.utype_);
                }
            }

            // Key holds the number of units in the city and Value the summed production cost from
            // the city's own entry; both are 0 when there is no city or it is empty.
            return new KeyValuePair<int, int>(total, value);
        }

        /// <summary>
        /// Rebuilds a saved player: scalar values come from caMap, then hints, hates, interests and
        /// build weights are read from bin in the order encodeInternal writes them, and the
        /// managers read their own parts after that.
        /// </summary>
        public EDIEPlayer(int position, Dictionary<string, string> caMap, CEncodedObjectInputBufferI bin, string logpath, 
            string logname, AIEventInterfaceI aiEvent, AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel)
            : base(position, logpath, logname, caMap, bin, aiEvent, command, query, cheat, logLevel)
        {
            elogger_ = new CSubLog("EDIEPlayer:" + Convert.ToString(position), realLog_);
            elogger_.info("D Logger Log Open: " + logpath + " " + logname);
            elogger_.info("Position " + Convert.ToSingle(position) + " waking up.");

            dumb_out = EncodeUtil.parseInt(caMap[EDIE_AI_DUMB_OUT_ATTR]);
            s_uratio = EncodeUtil.parseInt(caMap[EDIE_AI_SURATION_ATTR]);
            agres = EncodeUtil.parseInt(caMap[EDIE_AI_AGRES_ATTR]);
            bival = EncodeUtil.parseInt(caMap[EDIE_AI_BIVAL_ATTR]);
            stratReview_ = EncodeUtil.fromBoolString(caMap[EDIE_AI_STRAT_REV_ATTR]);
            curturn_ = EncodeUtil.parseInt(caMap[EDIE_AI_CURTURN_ATTR]);

            // Hints are decoded from the buffer instead of being copied.
            hints_ = new CDLLHints(bin);

            // initialize phrases
            talksSmack_ = EncodeUtil.fromBoolString(hints_.hints_[TALK_SMACK_ATTR].getValue());

            // load hates
            bin.nextTag(EDIE_AI_HATE_TAGS);
            // Entries are collected first and the array is sized by their count, so player indexes
            // must run 0..count-1 as encodeInternal writes them; with no entries the array stays
            // null.
            if (bin.hasChildren())
            {
                List<KeyValuePair<int,int>> htes = new List<KeyValuePair<int,int>>();

                bin.firstChild();
                while (!bin.reachedEndTag(EDIE_AI_HATE_TAGS))
                {
                    bin.nextTag(EDIE_AI_HATE_TAG);
                    Dictionary<string, string> map = bin.getAttributes();
                    int player = EncodeUtil.parseInt(map[EDIE_AI_HATE_PLAYER_ATTR]);
                    int val = EncodeUtil.parseInt(map[EDIE_AI_HATE_VAL_ATTR]);
                    htes.Add(new KeyValuePair<int,int>(player, val));
                    bin.endTag(EDIE_AI_HATE_TAG);
                }

                // Each value lands at the index stored in its player attribute, not its reading
                // order.
                hate = new int[htes.Count];
                foreach (KeyValuePair<int, int> hte in htes)
                    hate[hte.Key] = hte.Value;
            }
            bin.endTag(EDIE_AI_HATE_TAGS);

            // load interests
            bin.nextTag(EDIE_AI_IVAL_TAGS);
            if (bin.hasChildren())
            {
                List<KeyValuePair<int,int>> ivals = new List<KeyValuePair<int,int>>();

                bin.firstChild();
                while (!bin.reachedEndTag(EDIE_AI_IVAL_TAGS))
                {
                    bin.nextTag(EDIE_AI_IVAL_TAG);
                    Dictionary<string, string> map = bin.getAttributes();
                    int player = EncodeUtil.parseInt(map[EDIE_AI_IVAL_PLAYER_ATTR]);
                    int val = EncodeUtil.parseInt(map[EDIE_AI_IVAL_VAL_ATTR]);
                    ivals.Add(new KeyValuePair<int, int>(player, val));
                    bin.endTag(EDIE_AI_IVAL_TAG);
                }
                // Same sizing and placement rules as for hate.
                ival = new int[ivals.Count];
                foreach (KeyValuePair<int, int> iv in ivals)
                    ival[iv.Key] = iv.Value;
            }
            bin.endTag(EDIE_AI_IVAL_TAGS);


            // load Uratios
            bin.nextTag(EDIE_AI_URATIO_TAGS);
            // Weights are restored as saved; s_uratio was already read from its attribute and is
            // not recomputed here.
            if (bin.hasChildren())
            {
                bin.firstChild();
                while (!bin.reachedEndTag(EDIE_AI_URATIO_TAGS))
                {
                    bin.nextTag(EDIE_AI_URATIO_TAG);
                    Dictionary<string, string> attributes = bin.getAttributes();
                    String type = attributes[EDIE_AI_URATIO_UTYPE_ATTR];
                    int value = EncodeUtil.parseInt(attributes[EDIE_AI_URATIO_VAL_ATTR]);
                    uratio.SetValue(type, value);
                    bin.endTag(EDIE_AI_URATIO_TAG);
                }
            }
            bin.endTag(EDIE_AI_URATIO_TAGS);




            //continue as normal
            cdat_ = new ACDatManager(bin, this);  //aidata..
            // Unit type maps are built fresh rather than read from the buffer.
            utmaps_ = new EDIEUnitTypeMaps(this);  // info for aidata
            // Orders and projects read both their attributes from caMap and their children from
            // bin.
            aord_ = new AOrdManager(caMap, bin, this);        // unit orders-missions
            aproj_ = new AProjManager(caMap, bin, this);       // more orders
            prod_ = new ProductionManager(this);        // city policies
            queueManager_ = new UnitQueueManager(this);

            // load immunities
            if (EncodeUtil.fromBoolString(hints_.hints_[IMMUNE].getValue()))
            {
                // Immunity is set again because it is applied through the cheat interface at
                // construction.
                cheat_.immuneToDrain(position_);
            }
            // Recomputed from the current unit set rather than saved.
            checkSubmerge_ = "EEUNITS" == query_.unitSetKey();
        }

        /// <summary>
        /// Writes base attributes, own scalar values, order and project attributes, then base
        /// children, hints, hates, interests, build weights, unit data, and order and project
        /// children; the restore constructor reads this same sequence.
        /// </summary>
        public override void encodeInternal(CEncodedObjectOutputBufferI output)
        {
            base.encodeAttr(output);

            output.addAttr(EDIE_AI_CURTURN_ATTR, Convert.ToString(curturn_));
            output.addAttr(EDIE_AI_DUMB_OUT_ATTR, Convert.ToString(dumb_out));
            output.addAttr(EDIE_AI_SURATION_ATTR, Convert.ToString(s_uratio));
            output.addAttr(EDIE_AI_AGRES_ATTR, Convert.ToString(agres));
            output.addAttr(EDIE_AI_BIVAL_ATTR, Convert.ToString(bival));
            output.addAttr(EDIE_AI_STRAT_REV_ATTR, EncodeUtil.makeBoolString(stratReview_));


            aord_.encodeAttr(output);
            aproj_.encodeAttr(output);
            base.encodeChildren(output);

            hints_.encode(output);

            // hates
            output.openObject(EDIE_AI_HATE_TAGS);
            // A null array writes an empty group, which the restore constructor reads back as
            // null.
            if (hate != null)
            {
                for (int i = 0; i < hate.Length; i++)
                {
                    output.openObject(EDIE_AI_HATE_TAG);
                    // The array index is written as the player value that decoding uses for
                    // placement.
                    output.addAttr(EDIE_AI_HATE_PLAYER_ATTR, Convert.ToString(i));
                    output.addAttr(EDIE_AI_HATE_VAL_ATTR, Convert.ToString(hate[i]));
                    output.objectEnd();
                }
            }
            output.objectEnd();

            // interests
            output.openObject(EDIE_AI_IVAL_TAGS);
            if (ival != null)
            {
                for (int i = 0; i < ival.Length; i++)
                {
                    output.openObject(EDIE_AI_IVAL_TAG);
                    output.addAttr(EDIE_AI_IVAL_PLAYER_ATTR, Convert.ToString(i));
                    output.addAttr(EDIE_AI_IVAL_VAL_ATTR, Convert.ToString(ival[i]));
                    output.objectEnd();
                }
            }
            output.objectEnd();

            // uratios
            output.openObject(EDIE_AI_URATIO_TAGS);

            // Each build weight is written with its type key; s_uratio was already written as an
            // attribute.
            List<String> keys = uratio.getKeys();
            foreach (String destination in keys)
            {
                output.openObject(EDIE_AI_URATIO_TAG);
                output.addAttr(EDIE_AI_URATIO_UTYPE_ATTR, destination);
                output.addAttr(EDIE_AI_URATIO_VAL_ATTR, Convert.ToString(uratio.valueOf(destination)));
                output.objectEnd();
            }
            output.objectEnd();

            cdat_.encode(output);
            aord_.encodeChildren(output);
            aproj_.encodeChildren(output);

        }

        /// <summary>
        /// The base restore runs first, then unit data, orders and projects verify themselves in
        /// that order.
        /// </summary>
        public override void aiRestored(CStateEvent cse)
        {
            elogger_.info("Restored started");
            base.aiRestored(cse);
            elogger_.info("Restored done");
            cdat_.verify();  // well make sure all our data is there..
            aord_.verify();
            aproj_.verify();
            elogger_.info("Restored return");
            elogger_.info(pname_ + " is now self aware.");
        }

        /// <summary>
        /// Describes this player type for game creation: the info record, a name hint, the boolean
        /// Talk Smack hint defaulting to false, the drain-immunity hint and a file name hint; the
        /// constructors later look up TALK_SMACK_ATTR and IMMUNE in the chosen hints.
        /// </summary>
        public static CDLLHints getHints()  // for farpoint to query us for create game info, this defines us
        {
            CDLLHints hints = new CDLLHints(new CDLLInfo("EDIE", "Classic AI", "ai from '93 empire Deluxe. Try with B/S/A games", "3.0"));
            hints.addInfo(getGeneralNameHint());
            hints.addInfo(new CDLLBoolHintInfo(TALK_SMACK_ATTR, "Talk Smack", "Makes you want to hit him harder", false));
            hints.addInfo(getImuuneDrainHint());
            hints.addInfo(getGeneralFileNameHint());
            return hints;
        }

        #region encode/decode
        /// <summary>
        /// Attribute and tag names used by encodeInternal and the restore constructor; both sides
        /// must use the same strings.
        /// </summary>
        public const String EDIE_AI_CURTURN_ATTR = "CTURN";
        public const String EDIE_AI_DUMB_OUT_ATTR = "DO";
        public const String EDIE_AI_SURATION_ATTR = "SUR";
        public const String EDIE_AI_AGRES_ATTR = "AGRES";
        public const String EDIE_AI_BIVAL_ATTR = "BIVAL";
        public const String EDIE_AI_HATE_TAGS = "HATE";
        public const String EDIE_AI_HATE_TAG = "H";
        /// <summary>
        /// "P" and "V" are shared by hate and interest entries, which are told apart by their
        /// enclosing tags.
        /// </summary>
        public const String EDIE_AI_HATE_PLAYER_ATTR = "P";
        public const String EDIE_AI_HATE_VAL_ATTR = "V";
        public const String EDIE_AI_IVAL_TAGS = "IVAL";
        public const String EDIE_AI_IVAL_TAG = "I";
        public const String EDIE_AI_IVAL_PLAYER_ATTR = "P";
        public const String EDIE_AI_IVAL_VAL_ATTR = "V";
        public const String EDIE_AI_STRAT_REV_ATTR = "STRVW";
        public const String EDIE_AI_URATIO_TAGS = "URS";
        public const String EDIE_AI_URATIO_TAG = "UR";
        public const String EDIE_AI_URATIO_UTYPE_ATTR = "UT";
        public const String EDIE_AI_URATIO_VAL_ATTR = "V";

        /// <summary>
        /// Key of the Talk Smack hint, both declared in getHints and read by both constructors.
        /// </summary>
        private const String TALK_SMACK_ATTR = "TSMACK";
        #endregion

    }
}
