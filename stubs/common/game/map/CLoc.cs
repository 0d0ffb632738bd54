// Stand-in for the game's AI SDK: a square of the map.
namespace com.zennedex.empire.common.game.map {
    public class CLoc {
        public short x;
        public short y;

        public CLoc(int x, int y) {
            this.x = (short)x;
            this.y = (short)y;
        }

        /// <summary>
        /// Copies the coordinates of other into this object.
        /// </summary>
        public void set(CLoc other) {
            x = other.x;
            y = other.y;
        }

        public bool areEqual(CLoc other) {
            return other != null && x == other.x && y == other.y;
        }

        public override string ToString() {
            return "(" + x + "," + y + ")";
        }
    }
}
