// Stand-in for the game's AI SDK: an order given to a unit, and the order a unit is under.
using com.zennedex.empire.common.game.map;

namespace com.zennedex.empire.common.game.order {
    public class COrder {
        public readonly string ordType_;
        public readonly string arg_;
        public readonly CLoc loc_;
        public readonly int dir_ = 8;
        /// <summary>
        /// Lets a move end aboard a friendly carrier, or in a friendly city, on its target square.
        /// </summary>
        public bool useEmbark_ = false;

        public COrder(string code) {
            ordType_ = code;
        }

        public COrder(string code, string arg) {
            ordType_ = code;
            arg_ = arg;
        }

        public COrder(string code, CLoc target) {
            ordType_ = code;
            loc_ = new CLoc(target.x, target.y);
        }

        public COrder(string code, int dir) {
            ordType_ = code;
            dir_ = dir;
        }
    }
}
