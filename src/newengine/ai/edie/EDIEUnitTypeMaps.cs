using com.zennedex.empire.ai.edie;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.unit;
namespace com.zennedex.empire.newengine.ai.edie {
	/// <summary>
	/// Per-player lookup tables keyed by unit type code: b_uratio, threat_val, and up_value tables.
	/// All are filled once in the constructor and depend only on the unit set.
	/// </summary>
	public class EDIEUnitTypeMaps {
		public const int BARMY_V = 200;
		public readonly ADictStringInt b_uratio = new ADictStringInt();
		public readonly ADictStringInt threat_val = new ADictStringInt();
		public readonly System.Collections.Generic.Dictionary<int, ADictStringInt> up_value = new System.Collections.Generic.Dictionary<int, ADictStringInt>();
		public EDIEUnitTypeMaps(EDIEPlayer player) {
			// Only the "EBUNITS" and "ESUNITS" sets differ here. They change just the IN and FI
			// ratios and the FI threat value.
			bool be_lo = (player.query_.unitSetKey() == "EBUNITS" || player.query_.unitSetKey() == "ESUNITS");
			b_uratio.SetValue("CI", 0);
			// With be_lo, IN gets BARMY_V (200); otherwise it gets 130.
			b_uratio.SetValue("IN", (be_lo ? BARMY_V : 130));
			b_uratio.SetValue("FI", (be_lo ? 50 : 30));
			b_uratio.SetValue("TR", 20);
			b_uratio.SetValue("DE", 18);
			b_uratio.SetValue("SU", 15);
			b_uratio.SetValue("CR", 12);
			b_uratio.SetValue("BB", 10);
			b_uratio.SetValue("AC", 8);
			b_uratio.SetValue("AR", 70);
			b_uratio.SetValue("BO", 25);
			b_uratio.SetValue("AB", 0);
			b_uratio.SetValue("CNUT", 0);
			threat_val.SetValue("CI", 0);
			threat_val.SetValue("IN", 0);
			threat_val.SetValue("FI", (be_lo ? 4 : 3));
			threat_val.SetValue("TR", 3);
			threat_val.SetValue("DE", 5);
			threat_val.SetValue("SU", 5);
			threat_val.SetValue("CR", 8);
			threat_val.SetValue("BB", 12);
			threat_val.SetValue("AC", 5);
			threat_val.SetValue("AR", 0);
			threat_val.SetValue("BO", 5);
			threat_val.SetValue("AB", 0);
			threat_val.SetValue("CNUT", 0);
			// Only keys 0 to 4 are added, and Dictionary.Add throws if a key repeats. In every
			// table "CI", "AB" and "CNUT" map to zero.
			ADictStringInt ad_0 = new ADictStringInt();
			up_value.Add(0, ad_0);
			ad_0.SetValue("CI", 0);
			ad_0.SetValue("IN", 5);
			ad_0.SetValue("FI", 8);
			ad_0.SetValue("TR", 0);
			ad_0.SetValue("DE", 5);
			ad_0.SetValue("SU", 8);
			ad_0.SetValue("CR", 8);
			ad_0.SetValue("BB", 10);
			ad_0.SetValue("AC", 1);
			ad_0.SetValue("AR", 8);
			ad_0.SetValue("BO", 10);
			ad_0.SetValue("AB", 0);
			ad_0.SetValue("CNUT", 0);
			ADictStringInt ad_1 = new ADictStringInt();
			up_value.Add(1, ad_1);
			ad_1.SetValue("CI", 0);
			ad_1.SetValue("IN", 5);
			ad_1.SetValue("FI", 8);
			ad_1.SetValue("TR", 5);
			ad_1.SetValue("DE", 4);
			ad_1.SetValue("SU", 3);
			ad_1.SetValue("CR", 5);
			ad_1.SetValue("BB", 6);
			ad_1.SetValue("AC", 4);
			ad_1.SetValue("AR", 8);
			ad_1.SetValue("BO", 4);
			ad_1.SetValue("AB", 0);
			ad_1.SetValue("CNUT", 0);
			ADictStringInt ad_2 = new ADictStringInt();
			up_value.Add(2, ad_2);
			ad_2.SetValue("CI", 0);
			ad_2.SetValue("IN", 5);
			ad_2.SetValue("FI", 0);
			ad_2.SetValue("TR", 5);
			ad_2.SetValue("DE", 0);
			ad_2.SetValue("SU", 0);
			ad_2.SetValue("CR", 0);
			ad_2.SetValue("BB", 0);
			ad_2.SetValue("AC", 0);
			ad_2.SetValue("AR", 5);
			ad_2.SetValue("BO", 0);
			ad_2.SetValue("AB", 0);
			ad_2.SetValue("CNUT", 0);
			ADictStringInt ad_3 = new ADictStringInt();
			up_value.Add(3, ad_3);
			ad_3.SetValue("CI", 0);
			ad_3.SetValue("IN", 5);
			ad_3.SetValue("FI", 0);
			ad_3.SetValue("TR", 12);
			ad_3.SetValue("DE", 0);
			ad_3.SetValue("SU", 0);
			ad_3.SetValue("CR", 0);
			ad_3.SetValue("BB", 0);
			ad_3.SetValue("AC", 0);
			ad_3.SetValue("AR", 5);
			ad_3.SetValue("BO", 0);
			ad_3.SetValue("AB", 0);
			ad_3.SetValue("CNUT", 0);
			ADictStringInt ad_4 = new ADictStringInt();
			up_value.Add(4, ad_4);
			ad_4.SetValue("CI", 0);
			ad_4.SetValue("IN", 5);
			ad_4.SetValue("FI", 5);
			ad_4.SetValue("TR", 0);
			ad_4.SetValue("DE", 4);
			ad_4.SetValue("SU", 3);
			ad_4.SetValue("CR", 6);
			ad_4.SetValue("BB", 10);
			ad_4.SetValue("AC", 6);
			ad_4.SetValue("AR", 8);
			ad_4.SetValue("BO", 5);
			ad_4.SetValue("AB", 0);
			ad_4.SetValue("CNUT", 0);
		}
		/// <summary>
		/// TR and AC are both protected and runaway. AB is protected only.
		/// </summary>
		public bool protectUnit(string unitType) {
			return (unitType == "TR" || unitType == "AC" || unitType == "AB");
		}
		public bool isRunaway(CUnit aiunit) {
			return (aiunit.utype_ == "TR" || aiunit.utype_ == "AC");
		}
	}
}
