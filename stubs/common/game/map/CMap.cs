// Stand-in for the game's AI SDK: one player's view of the map, and the terrain type the cheat
// interface returns. The game stand-in owns the terrain and the seen squares; this view reads them.
using System;
using System.Collections.Generic;

namespace com.zennedex.empire.common.game.map {
    public class CTerrain {
        public readonly string terrain_;

        public CTerrain(string terrain) {
            terrain_ = terrain;
        }
    }

    public class CMap {
        /// <summary>
        /// Steps for the directions 0 (north) to 7 (north-west) clockwise; 8 stays on the square.
        /// </summary>
        public static readonly int[] DX = new int[] { 0, 1, 1, 1, 0, -1, -1, -1, 0 };
        public static readonly int[] DY = new int[] { -1, -1, 0, 1, 1, 1, 0, -1, 0 };

        public readonly int width_;
        public readonly int height_;
        private readonly char[,] terrain_;
        private readonly bool[,] seen_;

        /// <summary>
        /// seen may be null, in which case every square reads as seen.
        /// </summary>
        public CMap(char[,] terrain, bool[,] seen) {
            terrain_ = terrain;
            seen_ = seen;
            width_ = terrain.GetLength(0);
            height_ = terrain.GetLength(1);
        }

        public bool onMap(int x, int y) {
            return x >= 0 && y >= 0 && x < width_ && y < height_;
        }

        /// <summary>
        /// The terrain letter, "B" for a square not seen yet, null off the map.
        /// </summary>
        public string getMapLocation(int x, int y) {
            if (!onMap(x, y)) return null;
            if (seen_ != null && !seen_[x, y]) return "B";
            return terrain_[x, y].ToString();
        }

        public string getMapLocation(CLoc loc) {
            return getMapLocation(loc.x, loc.y);
        }

        /// <summary>
        /// With ring the squares at distance r exactly, else every square within r.
        /// </summary>
        public List<CLoc> getLocsToCheck(CLoc c, int r, bool ring) {
            List<CLoc> locs = new List<CLoc>();
            for (int y = c.y - r; y <= c.y + r; y++) {
                for (int x = c.x - r; x <= c.x + r; x++) {
                    if (!onMap(x, y)) continue;
                    if (ring && Math.Max(Math.Abs(x - c.x), Math.Abs(y - c.y)) != r) continue;
                    locs.Add(new CLoc(x, y));
                }
            }
            return locs;
        }

        public List<CLoc> getEdgeLocsToCheck(CLoc c, int r) {
            return getLocsToCheck(c, r, true);
        }

        public List<CLoc> getSurrounding(CLoc loc) {
            return getLocsToCheck(loc, 1, true);
        }

        public List<CLoc> getAdjacentSeaLocs(CLoc loc) {
            List<CLoc> locs = new List<CLoc>();
            List<CLoc> around = getSurrounding(loc);
            for (int i = 0; i < around.Count; i++) {
                char t = terrain_[around[i].x, around[i].y];
                if (t == 'S' || t == 'A') locs.Add(around[i]);
            }
            return locs;
        }

        public bool next2Sea(CLoc loc) {
            return getAdjacentSeaLocs(loc).Count > 0;
        }

        /// <summary>
        /// The stand-in world has no wasteland; only a square off the map counts as waste.
        /// </summary>
        public bool isWasteland(CLoc loc) {
            return !onMap(loc.x, loc.y);
        }

        /// <summary>
        /// Direction of the first step from from towards to, 8 when they are the same square.
        /// </summary>
        public int move_dir_l(CLoc from, CLoc to) {
            int dx = Math.Sign(to.x - from.x);
            int dy = Math.Sign(to.y - from.y);
            for (int dir = 0; dir < 9; dir++) {
                if (DX[dir] == dx && DY[dir] == dy) return dir;
            }
            return 8;
        }

        public CLoc getNextLocationFromDir(int x, int y, int dir) {
            int nx = x + DX[dir];
            int ny = y + DY[dir];
            if (!onMap(nx, ny)) return null;
            return new CLoc(nx, ny);
        }
    }
}
