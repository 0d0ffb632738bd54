/*
 * Holds an initial and a final location. set passes both of another TDual's locations to its own
 * fields' set and ignores null.
 */
using com.zennedex.empire.ai.edie;
using com.zennedex.empire.common.game.map;
namespace com.zennedex.empire.newengine.ai.edie {
	public class TDual {
		public readonly CLoc i_loc = new CLoc(0, 0); // inital
		public readonly CLoc f_loc = new CLoc(0, 0); // final
		public void set(TDual dual) {
			if (dual == null) return;
			i_loc.set(dual.i_loc);
			f_loc.set(dual.f_loc);
		}
	}
}
