/*
 * Builds fixed integer tables keyed by unit type code for the AI player: a ratio weight table, a
 * threat table and one value table per project type. The only input is the player's unit set key.
 * The "EBUNITS" and "ESUNITS" sets raise the "IN" and "FI" ratio weights and the "FI" threat
 * value; every other entry is the same for all sets. All tables are filled once, in the
 * constructor. The two predicate methods compare a type code against a fixed list and read no
 * table.
 */
using com.zennedex.empire.ai.edie;
using com.zennedex.empire.ai.common.player;
using com.zennedex.empire.common.game.unit;
namespace com.zennedex.empire.newengine.ai.edie {
	public class EDIEUnitTypeMaps {
		/// <summary>
		/// Ratio weight given to "IN" under the "EBUNITS" and "ESUNITS" sets; every other set gets
		/// 130.
		/// </summary>
		public const int BARMY_V = 200;
		/// <summary>
		/// Ratio weight per unit type code. "CI", "AB" and "CNUT" are set to zero here.
		/// </summary>
		public readonly ADictStringInt b_uratio = new ADictStringInt();
		/// <summary>
		/// Threat value per unit type code. "CI", "IN", "AR", "AB" and "CNUT" are zero.
		/// </summary>
		public readonly ADictStringInt threat_val = new ADictStringInt();
		/// <summary>
		/// Maps a project type to its own per-unit-type value table, with one entry for each of the
		/// five project types added below.
		/// </summary>
		public readonly System.Collections.Generic.Dictionary<int, ADictStringInt> up_value = new System.Collections.Generic.Dictionary<int, ADictStringInt>();
		public EDIEUnitTypeMaps(EDIEPlayer player) {
			// True only for the "EBUNITS" and "ESUNITS" sets. It selects the first alternative in
			// each choice below: "IN" becomes 200 instead of 130, "FI" becomes 50 instead of 30,
			// and the "FI" threat becomes 4 instead of 3.
			bool be_lo = (player.query_.unitSetKey() == "EBUNITS" || player.query_.unitSetKey() == "ESUNITS");
			b_uratio.SetValue("CI", 0);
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
			// One table per project type, P_KILLUNI to P_PROTUNI, and Dictionary.Add throws if a
			// key repeats. In every table "CI", "AB" and "CNUT" map to zero.
			ADictStringInt killUnitValues = new ADictStringInt();
			up_value.Add(AProj.P_KILLUNI, killUnitValues);
			killUnitValues.SetValue("CI", 0);
			killUnitValues.SetValue("IN", 5);
			killUnitValues.SetValue("FI", 8);
			killUnitValues.SetValue("TR", 0);
			killUnitValues.SetValue("DE", 5);
			killUnitValues.SetValue("SU", 8);
			killUnitValues.SetValue("CR", 8);
			killUnitValues.SetValue("BB", 10);
			killUnitValues.SetValue("AC", 1);
			killUnitValues.SetValue("AR", 8);
			killUnitValues.SetValue("BO", 10);
			killUnitValues.SetValue("AB", 0);
			killUnitValues.SetValue("CNUT", 0);
			ADictStringInt protectValues = new ADictStringInt();
			up_value.Add(AProj.P_PROTECT, protectValues);
			protectValues.SetValue("CI", 0);
			protectValues.SetValue("IN", 5);
			protectValues.SetValue("FI", 8);
			protectValues.SetValue("TR", 5);
			protectValues.SetValue("DE", 4);
			protectValues.SetValue("SU", 3);
			protectValues.SetValue("CR", 5);
			protectValues.SetValue("BB", 6);
			protectValues.SetValue("AC", 4);
			protectValues.SetValue("AR", 8);
			protectValues.SetValue("BO", 4);
			protectValues.SetValue("AB", 0);
			protectValues.SetValue("CNUT", 0);
			ADictStringInt captureValues = new ADictStringInt();
			up_value.Add(AProj.P_CAPTURE, captureValues);
			captureValues.SetValue("CI", 0);
			captureValues.SetValue("IN", 5);
			captureValues.SetValue("FI", 0);
			captureValues.SetValue("TR", 5);
			captureValues.SetValue("DE", 0);
			captureValues.SetValue("SU", 0);
			captureValues.SetValue("CR", 0);
			captureValues.SetValue("BB", 0);
			captureValues.SetValue("AC", 0);
			captureValues.SetValue("AR", 5);
			captureValues.SetValue("BO", 0);
			captureValues.SetValue("AB", 0);
			captureValues.SetValue("CNUT", 0);
			ADictStringInt invadeValues = new ADictStringInt();
			up_value.Add(AProj.P_INVADE, invadeValues);
			invadeValues.SetValue("CI", 0);
			invadeValues.SetValue("IN", 5);
			invadeValues.SetValue("FI", 0);
			invadeValues.SetValue("TR", 12);
			invadeValues.SetValue("DE", 0);
			invadeValues.SetValue("SU", 0);
			invadeValues.SetValue("CR", 0);
			invadeValues.SetValue("BB", 0);
			invadeValues.SetValue("AC", 0);
			invadeValues.SetValue("AR", 5);
			invadeValues.SetValue("BO", 0);
			invadeValues.SetValue("AB", 0);
			invadeValues.SetValue("CNUT", 0);
			ADictStringInt protectUnitValues = new ADictStringInt();
			up_value.Add(AProj.P_PROTUNI, protectUnitValues);
			protectUnitValues.SetValue("CI", 0);
			protectUnitValues.SetValue("IN", 5);
			protectUnitValues.SetValue("FI", 5);
			protectUnitValues.SetValue("TR", 0);
			protectUnitValues.SetValue("DE", 4);
			protectUnitValues.SetValue("SU", 3);
			protectUnitValues.SetValue("CR", 6);
			protectUnitValues.SetValue("BB", 10);
			protectUnitValues.SetValue("AC", 6);
			protectUnitValues.SetValue("AR", 8);
			protectUnitValues.SetValue("BO", 5);
			protectUnitValues.SetValue("AB", 0);
			protectUnitValues.SetValue("CNUT", 0);
		}
		/// <summary>
		/// True for "TR", "AC" and "AB". Any other code, including null, gives false.
		/// </summary>
		public bool protectUnit(string unitType) {
			return (unitType == "TR" || unitType == "AC" || unitType == "AB");
		}
		/// <summary>
		/// Tests the same way as protectUnit but leaves out "AB", so only "TR" and "AC" units give
		/// true.
		/// </summary>
		public bool isRunaway(CUnit aiunit) {
			return (aiunit.utype_ == "TR" || aiunit.utype_ == "AC");
		}
	}
}
