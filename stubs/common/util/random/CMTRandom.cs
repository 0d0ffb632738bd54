// Stand-in for the game's AI SDK: random numbers, handed on to System.Random, and a weighted pick.
using System;

namespace com.zennedex.empire.common.util.random {
    public class CMTRandom {
        private readonly Random random_;

        public CMTRandom() {
            random_ = new Random();
        }

        public CMTRandom(int seed) {
            random_ = new Random(seed);
        }

        /// <summary>
        /// A number in [0, bound).
        /// </summary>
        public int nextInt(int bound) {
            return random_.Next(bound);
        }
    }

    /// <summary>
    /// Picks an index of its first n entries with a chance in proportion to each weight.
    /// </summary>
    public class CProbTbl {
        public readonly int[] table;
        public int n;
        public int tot = 0;
        private readonly CMTRandom random_;

        public CProbTbl(int size, CMTRandom rnd) {
            table = new int[size];
            n = size;
            random_ = rnd;
        }

        public void recalc_ptab() {
            tot = 0;
            for (int i = 0; i < n; i++) tot += table[i];
        }

        public int rand_tab() {
            int r = random_.nextInt(tot);
            for (int i = 0; i < n; i++) {
                r -= table[i];
                if (r < 0) return i;
            }
            return n - 1;
        }
    }
}
