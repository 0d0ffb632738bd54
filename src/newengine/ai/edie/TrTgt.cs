/*
 * Pairs a location with a uint id. set takes both from another TrTgt and does nothing for null.
 */
using com.zennedex.empire.ai.edie;
using com.zennedex.empire.common.game.map;
namespace com.zennedex.empire.newengine.ai.edie {
	public class TrTgt {
		public readonly CLoc iloc = new CLoc(0, 0);
		public uint tcgid_ = 0;
		public void set(TrTgt trt) {
			if (trt == null) return;
			iloc.set(trt.iloc);
			tcgid_ = trt.tcgid_;
		}
	}
}
