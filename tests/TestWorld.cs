using System;
using System.IO;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.newengine;
using com.zennedex.empire.newengine.ai.edie;

/// <summary>
/// Builds a small game of the stand-in from scenario lines and joins EDIE players to it the way
/// the example does.
/// </summary>
public class TestWorld {
    /// <summary>
    /// 12 by 6: a west and an east land mass (columns 1-4 and 7-10, rows 1-4) with sea between.
    /// </summary>
    public const string MAP = "map 12 6\nrow SSSSSSSSSSSS\nrow SLLLLSSLLLLS\nrow SLLLLSSLLLLS\nrow SLLLLSSLLLLS\nrow SLLLLSSLLLLS\nrow SSSSSSSSSSSS\n";

    public readonly Game game_;
    public readonly StringWriter out_ = new StringWriter();
    public readonly string dir_;
    public readonly EDIEAI factory_ = new EDIEAI();

    public TestWorld(string lines) {
        dir_ = Path.Combine(Path.GetTempPath(), "edie-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir_);
        string file = Path.Combine(dir_, "scenario.txt");
        File.WriteAllText(file, "table " + Path.Combine(root(), "stubs", "newengine", "units.txt") + "\n" + lines);
        game_ = Game.load(file, out_);
    }

    public static string root() {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "EDIEAI.slnx"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public CDLLHints hints(string key, string value) {
        CDLLHints h = factory_.getHints().copy();
        if (key != null) h.hints_[key].setValue(value);
        return h;
    }

    public EDIEPlayer create(int seat, CDLLHints h) {
        Seat s = game_.seats_[seat];
        AIPlayer p = factory_.createAIPlayer(seat, dir_, s.logName_, h, s, s, s, s, 0);
        game_.attach(seat, p);
        return (EDIEPlayer)p;
    }

    public EDIEPlayer create(int seat) {
        return create(seat, factory_.getHints());
    }

    public EDIEPlayer player(int seat) {
        return (EDIEPlayer)game_.seats_[seat].ai_;
    }

    public string account() {
        return out_.ToString();
    }
}
