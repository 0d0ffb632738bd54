/*
 * Two flags fixed in the constructor and read-only afterwards.
 */
namespace com.zennedex.empire.newengine.ai.edie {
	public class TacResult {
		public readonly bool force_tac;
		public readonly bool exe_res;
		public TacResult(bool forced, bool exe) {
			force_tac = forced;
			exe_res = exe;
		}
	}
}
