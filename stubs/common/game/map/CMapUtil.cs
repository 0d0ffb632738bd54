// Stand-in for the game's AI SDK: distances and areas on the square grid.
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.common.game.map {
    public class CMapUtil {
        /// <summary>
        /// For direction j (0 north, clockwise to 7 north-west) the direction pointing the other way.
        /// </summary>
        public static readonly int[] rdir_tab = new int[] { 4, 5, 6, 7, 0, 1, 2, 3 };

        private readonly int width_;
        private readonly int height_;

        public CMapUtil(int width, int height) {
            width_ = width;
            height_ = height;
        }

        /// <summary>
        /// Distance in moves on a grid where diagonal steps cost the same as straight ones.
        /// </summary>
        public int getLocRange(CLoc a, CLoc b) {
            return Math.Max(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y));
        }

        /// <summary>
        /// Every square of the map within r of c, c included.
        /// </summary>
        public List<CLoc> getSurroundingRng(CLoc c, int r) {
            List<CLoc> locs = new List<CLoc>();
            for (int y = c.y - r; y <= c.y + r; y++) {
                for (int x = c.x - r; x <= c.x + r; x++) {
                    if (x >= 0 && y >= 0 && x < width_ && y < height_) locs.Add(new CLoc(x, y));
                }
            }
            return locs;
        }
    }
}
