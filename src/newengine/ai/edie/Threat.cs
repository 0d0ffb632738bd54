/*
 * Four integer counters. set takes all four from another Threat, or zeroes them all when given
 * null.
 */
using com.zennedex.empire.ai.edie;
namespace com.zennedex.empire.newengine.ai.edie {
	public class Threat {
		public int fl = 0;
		public int fs = 0;
		public int el = 0;
		public int es = 0;
		public void set(Threat threat) {
			if (threat == null) {
				fl = 0;
				fs = 0;
				el = 0;
				es = 0;
				return;
			}
			fl = threat.fl;
			fs = threat.fs;
			el = threat.el;
			es = threat.es;
		}
	}
}
