// Stand-in for the game's AI SDK: a seat of the game as every player sees it, and the game's rules.
namespace com.zennedex.empire.common.game.player {
    public class CPlayer {
        public readonly int position_;
        public readonly string name_;
        public bool living_ = true;
        private readonly bool human_;

        public CPlayer(int position, string name, bool human) {
            position_ = position;
            name_ = name;
            human_ = human;
        }

        public bool isEvilHuman() {
            return human_;
        }
    }

    public class CGameRules {
        public bool useExploration_ = true;
    }
}
