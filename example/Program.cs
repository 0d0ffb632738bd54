// The start: plays the game's part on the stand-in game. It loads a scenario, asks EDIEAI for its
// hints and build sets, creates a player for every AI seat, plays the turns, saves the players,
// reloads them and plays one more turn. Most lines printed are the stand-in game's own account.
using System;
using System.Collections.Generic;
using System.IO;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.newengine;
using com.zennedex.empire.newengine.ai.edie;

/// <summary>
/// Drives an EDIEAI factory against a Game built from a scenario file. Command-line options choose
/// the scenario, the number of turns, the seed, the hold point and the save and log paths, and they
/// set values in each AI seat's copy of the factory's hints. A bad option or scenario prints one
/// line and returns 2. Otherwise each non-human seat gets a player from createAIPlayer. After every
/// turn, report prints each EDIE player's state and adds its orders to one shared count, held. That
/// count also covers the extra turn played by the players reloaded from the save.
/// </summary>
public static class Program {
    public static int Main(string[] args) {
        string scenario = "stubs/newengine/scenario.txt";
        string save = "edie-save.xml";
        string logDir = "logs";
        // Null leaves the factory's default leader name; the hint is set only when --name is
        // given.
        string name = null;
        string namesFile = null;
        int turns = 30;
        // -1 keeps the scenario's own seed, since Game.load replaces it only for a seed of 0 or
        // more.
        int seed = -1;
        // 0 means no hold, because holdAt is called only for a positive turn.
        int holdAt = 0;
        bool smack = false;
        bool immune = false;
        Game game;
        try {
            // Options that take a value advance i with ++i, so their value is never read as a
            // scenario path. Any argument without a leading "--" is the scenario path, and the
            // last one given wins.
            for (int i = 0; i < args.Length; i++) {
                string a = args[i];
                if (a == "--smack") smack = true;
                else if (a == "--immune") immune = true;
                else if (a == "--turns") turns = number(args, ++i, a);
                else if (a == "--seed") seed = number(args, ++i, a);
                else if (a == "--hold-at") holdAt = number(args, ++i, a);
                else if (a == "--name") name = value(args, ++i, a);
                else if (a == "--names-file") namesFile = value(args, ++i, a);
                else if (a == "--save") save = value(args, ++i, a);
                else if (a == "--log") logDir = value(args, ++i, a);
                else if (a.StartsWith("--")) throw new ArgumentException("unknown option " + a);
                else scenario = a;
            }
            // Scenario errors are loaded inside the same try as option errors, so both end with
            // exit code 2 before any AI player exists.
            game = Game.load(scenario, Console.Out, seed);
        } catch (Exception ex) {
            Console.WriteLine("error: " + ex.Message);
            return 2;
        }
        Directory.CreateDirectory(logDir);

        EDIEAI factory = new EDIEAI();
        CDLLHints hints = factory.getHints();
        Console.WriteLine("AI " + hints.info_.key_ + " \"" + hints.info_.name_ + "\" version " + hints.info_.getValue());
        foreach (CDLLInfo h in hints.hints_.Values) Console.WriteLine("  hint " + h.key_ + " \"" + h.name_ + "\" = " + h.getValue());
        Console.WriteLine("build sets: " + string.Join(" ", factory.bestBuildSets()));

        for (int s = 0; s < game.seats_.Count; s++) {
            Seat seat = game.seats_[s];
            if (seat.human_) continue;
            // Each seat gets its own copy, so the values set below stay with this seat and are not
            // shared through the factory's hints.
            CDLLHints h = hints.copy();
            // These lines index hints_ directly, so each key must be among the factory's hints.
            // Unlike getValue, a missing key throws KeyNotFoundException here, outside the try.
            h.hints_["TSMACK"].setValue(smack ? "true" : "false");
            h.hints_[AIPlayerData.IMMUNE].setValue(immune ? "true" : "false");
            if (name != null) h.hints_[AIPlayerData.GENERAL_NAME].setValue(name);
            if (namesFile != null) h.hints_[AIPlayerData.GENERAL_FILE_NAME].setValue(namesFile);
            // The seat is passed for all four callback interfaces, with log level 1. Reload passes
            // the same arguments.
            AIPlayer p = factory.createAIPlayer(s, logDir, seat.logName_, h, seat, seat, seat, seat, 1);
            game.attach(s, p);
            seat.say("created through createAIPlayer, leader " + ((AIPlayerData)p).pname_ + ", drain weight " + seat.drainWeight(s));
        }
        // Each AI seat is asked for a hold at its third event poll of that turn.
        if (holdAt > 0) game.holdAt(holdAt, 3);

        Dictionary<string, int> held = new Dictionary<string, int>();
        for (int t = 0; t < turns; t++) {
            game.playTurn();
            report(game, held);
        }
        game.save(save);
        game.reload(save, factory, logDir, 1);
        game.playTurn();
        report(game, held);
        string line = "AI orders held at turn ends:";
        foreach (KeyValuePair<string, int> kv in held) line += " " + kv.Key + " " + kv.Value;
        Console.WriteLine(line);
        return 0;
    }

    /// <summary>
    /// One line per AI seat of what its strategy review left: hate, interest, the armor and
    /// infantry ratios with the sum of all ratios, the city data, the projects (type:value) and
    /// the orders by type.
    /// </summary>
    private static void report(Game game, Dictionary<string, int> held) {
        // Seats whose ai_ is not an EDIEPlayer, human or unattached, print nothing.
        for (int s = 0; s < game.seats_.Count; s++) {
            EDIEPlayer p = game.seats_[s].ai_ as EDIEPlayer;
            if (p == null) continue;
            int load = 0;
            int wait = 0;
            int threatened = 0;
            foreach (ACDat d in p.cdat_.cdat.Values) {
                load += d.f.n_ar_load;
                wait += d.f.n_tr_wait;
                if (d.f.threat.el > 0) threatened++;
            }
            string line = "review: hate " + join(p.hate) + " interest " + join(p.ival) + " AR/IN " + p.uratio.valueOf("AR")
                + "/" + p.uratio.valueOf("IN") + " of " + p.s_uratio + " dumb_out " + p.dumb_out + ", cities threatened "
                + threatened + ", load/wait " + load + "/" + wait + ", projects";
            for (int i = 0; i < p.aproj_.projVec.Count; i++) line += " " + p.aproj_.projVec[i].type + ":" + p.aproj_.projVec[i].value;
            Dictionary<string, int> orders = new Dictionary<string, int>();
            // orders counts by type for this seat and this turn only, while held keeps adding
            // across every seat and every call.
            List<AOrd> list = p.aord_.storage_.getListForWalk();
            for (int i = 0; i < list.Count; i++) {
                string k = list[i].otype_.desc_;
                orders[k] = orders.ContainsKey(k) ? orders[k] + 1 : 1;
                held[k] = held.ContainsKey(k) ? held[k] + 1 : 1;
            }
            line += ", orders";
            foreach (KeyValuePair<string, int> kv in orders) line += " " + kv.Key + " " + kv.Value;
            game.seats_[s].say(line);
        }
    }

    /// <summary>
    /// Precondition: i must still be inside args, so an option given last, such as "--turns", fails
    /// with "--turns needs a value".
    /// </summary>
    private static string value(string[] args, int i, string option) {
        if (i >= args.Length) throw new ArgumentException(option + " needs a value");
        return args[i];
    }

    private static int number(string[] args, int i, string option) {
        int n;
        // Reading args[i] here is within bounds, because value has already checked i. For example,
        // "--seed x" gives "--seed takes a whole number, not x".
        if (!int.TryParse(value(args, i, option), out n)) throw new ArgumentException(option + " takes a whole number, not " + args[i]);
        return n;
    }

    private static string join(int[] values) {
        // "-" marks an array the player has not filled.
        if (values == null) return "-";
        string s = "";
        // For example, {3, 0, 5} gives "3,0,5".
        for (int i = 0; i < values.Length; i++) s += (i > 0 ? "," : "") + values[i];
        return s;
    }
}
