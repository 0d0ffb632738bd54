/*
 * Holds an order's target: a location, two unit gids, and TDual and TrTgt sub-records. set copies
 * a non-null source field by field into these readonly objects, and clear zeroes every field in
 * place.
 */
using com.zennedex.empire.common.util.xml;
using com.zennedex.empire.common.util.log;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.game.map;


namespace com.zennedex.empire.newengine.ai.edie
{
	public class ATgtOrd
	{

		public void set(ATgtOrd tord)
		{
			if(tord == null) return;
			ugid_ = tord.ugid_;
			cgid_ = tord.cgid_;
			trt.set(tord.trt);
			dual.set(tord.dual);
			loc.set(tord.loc);
		}
		
		public void clear()
		{
			loc.x = 0; loc.y = 0;
			ugid_ = 0;
			cgid_ = 0;
			dual.f_loc.x = 0; dual.f_loc.y = 0;
			dual.i_loc.x = 0; dual.i_loc.y = 0;
			trt.iloc.x = 0; trt.iloc.y = 0; trt.tcgid_ = 0;
		}
		
		public readonly CLoc loc = new CLoc (0, 0); 
		public readonly TDual dual = new TDual(); 
		public readonly TrTgt trt = new TrTgt();


		public uint ugid_ = 0;
		public uint cgid_ = 0;
		


	}
}
