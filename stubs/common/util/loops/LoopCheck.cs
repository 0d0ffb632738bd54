// Stand-in for the game's AI SDK: a guard against endless loops.
using com.zennedex.empire.common.util.log;

namespace com.zennedex.empire.common.util.loops {
    public class LoopCheck {
        private readonly int limit_;
        private readonly CSubLog logger_;
        private int count_ = 0;
        private bool exceeded_ = false;

        public LoopCheck(int limit, CSubLog logger) {
            limit_ = limit;
            logger_ = logger;
        }

        public void reset() {
            count_ = 0;
            exceeded_ = false;
        }

        /// <summary>
        /// Counts one pass; false once more than the limit have been counted since reset.
        /// </summary>
        public bool loopCheck() {
            count_++;
            if (count_ <= limit_) return true;
            if (!exceeded_) logger_.info("Loop limit of " + limit_ + " passes exceeded");
            exceeded_ = true;
            return false;
        }

        public bool wasExceeded() {
            return exceeded_;
        }
    }
}
