// Stand-in for the game's AI SDK: what the game asks of an AI plug-in, and a player it gets back.
using System.Collections.Generic;
using com.zennedex.empire.ai.common.proc;
using com.zennedex.empire.common.game.hints;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.ai.common.player {
    public abstract class AIPlayer {
    }

    public abstract class AIPlayerFactory {
        public abstract List<string> bestBuildSets();
        public abstract CDLLHints getHints();
        public abstract AIPlayer createAIPlayer(int position, string logpath, string logname, CDLLHints hints,
            AIEventInterfaceI aiEvent, AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel);
        public abstract AIPlayer reloadAIPlayer(int position, CEncodedObjectInputBufferI bin, string logpath, string logname,
            AIEventInterfaceI aiEvent, AICommandInterfaceI command, AIQueryI query, AICheatI cheat, int logLevel);
    }
}
