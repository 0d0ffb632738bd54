/*
 * Holds one project: its index, score, target location and target gid, a type code, a threat
 * record and assignment counters. It reads and writes itself as one AP tag with short attribute
 * names. The decoding constructor and encode must name the same attributes, since reading looks
 * each one up by name. ToString prints the index, location, target and a readable type label.
 */
using System;
using System.Collections.Generic;
using com.zennedex.empire.common.game.map;
using com.zennedex.empire.common.game.unit;
using com.zennedex.empire.common.util.xml;


namespace com.zennedex.empire.newengine.ai.edie
{
	public class AProj {

		/// <summary>
		/// The five live types are 0 through 4; P_DEAD takes the value 5, one past the last live
		/// type.
		/// </summary>
		public const int N_PROJTYP = 5;
		public const int P_KILLUNI = 0;
		public const int P_PROTECT = 1;
		public const int P_CAPTURE = 2;
		public const int P_INVADE = 3;
		public const int P_PROTUNI = 4;
		public const int P_DEAD = 5;
        /// <summary>
        /// Marks an order that belongs to no project.
        /// </summary>
        public const int NO_PROJ = -1;

        public readonly int pidx;
		/// <summary>
		/// A new project starts strongly negative until its score is computed.
		/// </summary>
		public int value = -32000;
		/// <summary>
		/// The reference is readonly but x and y stay writable, so the location is changed in place
		/// rather than replaced.
		/// </summary>
		public readonly CLoc tloc = new CLoc (0, 0);
		public uint tnum = 0;

		public readonly Threat threat = new Threat ();
		public int type = P_DEAD;
		public int n_asgn = 0;
		public int n_break = 0;
		public int rpad = 0;

		public const string TAGS = "APS";
		public const string TAG = "AP";
		public const string PIDX_ATTR = "PIDX";
		public const string VALUE_ATTR = "VAL";
		public const string TLOCX_ATTR = "TLX";
		public const string TLOCY_ATTR = "TLY";
		public const string TNUM_ATTR = "TN";
		public const string PTYPE_ATTR = "PT";
		public const string N_ASSIGN_ATTR = "NASS";
		public const string N_BREAK_ATTR = "NBR";
		public const string RPAD_ATTR = "RPAD";
		public const string FL_ATTR = "FL";
		public const string FS_ATTR = "FS";
		public const string EL_ATTR = "EL";
		public const string ES_ATTR = "ES";

		public AProj (int idx)
		{
			pidx = idx;
		}

		public AProj (CEncodedObjectInputBufferI bin)
		{
			bin.nextTag (TAG);
			Dictionary<string, string> attrs = bin.getAttributes ();
			// Each lookup throws KeyNotFoundException if that attribute is absent from the tag.
			pidx = EncodeUtil.parseInt (attrs[PIDX_ATTR]);
			value = EncodeUtil.parseInt (attrs [VALUE_ATTR]);
			// Coordinates are narrowed to short, so values outside the short range wrap.
			tloc.x = (short)EncodeUtil.parseInt (attrs [TLOCX_ATTR]);
			tloc.y = (short)EncodeUtil.parseInt (attrs [TLOCY_ATTR]);
			tnum = EncodeUtil.parseUInt (attrs [TNUM_ATTR]);
			type = EncodeUtil.parseInt (attrs [PTYPE_ATTR]);
			n_asgn = EncodeUtil.parseInt (attrs [N_ASSIGN_ATTR]);
			n_break = EncodeUtil.parseInt (attrs [N_BREAK_ATTR]);
			rpad = EncodeUtil.parseInt (attrs [RPAD_ATTR]);

			threat.fl = EncodeUtil.parseInt (attrs [FL_ATTR]);
			threat.fs = EncodeUtil.parseInt (attrs [FS_ATTR]);
			threat.es = EncodeUtil.parseInt (attrs [ES_ATTR]);
			threat.el = EncodeUtil.parseInt (attrs [EL_ATTR]);

			bin.endTag (TAG);

		}

		public void encode (CEncodedObjectOutputBufferI output)
		{
			output.openObject (TAG);
			output.addAttr (PIDX_ATTR, Convert.ToString (pidx));
			output.addAttr (VALUE_ATTR, Convert.ToString (value));
			output.addAttr (TLOCX_ATTR, Convert.ToString (tloc.x));
			output.addAttr (TLOCY_ATTR, Convert.ToString (tloc.y));
			output.addAttr (TNUM_ATTR, Convert.ToString (tnum));
			output.addAttr (PTYPE_ATTR, Convert.ToString (type));
			output.addAttr (N_ASSIGN_ATTR, Convert.ToString (n_asgn));
			output.addAttr (N_BREAK_ATTR, Convert.ToString (n_break));
			output.addAttr (RPAD_ATTR, Convert.ToString (rpad));
			output.addAttr (FL_ATTR, Convert.ToString (threat.fl));
			output.addAttr (FS_ATTR, Convert.ToString (threat.fs));
			// EL is written before ES while decoding reads ES first; this is harmless because
			// attributes are looked up by name.
			output.addAttr (EL_ATTR, Convert.ToString (threat.el));
			output.addAttr (ES_ATTR, Convert.ToString (threat.es));
			output.objectEnd ();
		}

		public override string ToString ()
		{

			return  "PROJ: " + Convert.ToString (pidx) + " Loc " + tloc + 
				" tnum " + Convert.ToString (tnum) +
				" PT: " + getPTypeStr();
		}

		string getPTypeStr() 
		{
			switch (type) {
			case P_KILLUNI:
				return "Kill/Chase";
			case P_PROTECT:
				return "Protect City";
			case P_CAPTURE:
				return "Capture";
			case P_INVADE:
				return "Invade";
			case P_PROTUNI:
				return "Protect Unit";
			default:
				// P_DEAD and any other value outside 0 to 4 print as "No Proj".
				return "No Proj";
			}
		}


		
	}
}
