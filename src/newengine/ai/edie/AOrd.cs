/*
 * Holds the AI's current order for one unit, identified by gid_: an order type, a project index
 * and target data in tord. copy makes a new order and set overwrites this one from another, and
 * both copy tord through its set method. The loading constructor and encode share one flat
 * attribute list: the type code, pidx, tord.loc, dual.i_loc and dual.f_loc, trt.iloc and
 * trt.tcgid_, and the ugid_ and cgid_ values.
 */
using System;
using System.Collections.Generic;

using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine.ai.edie {
    public class AOrd {
        public readonly uint gid_;
    
        /// <summary>
        /// A new order starts with no type and pidx AProj.NO_PROJ.
        /// </summary>
        public AIOrderType otype_ = AIOrderType.ARD_NONE;
        public int pidx = AProj.NO_PROJ;
        public readonly ATgtOrd tord = new ATgtOrd();
        
        public const string TAGS = "AORDS";
        public const string TAG = "AORD";
        public const string AORD_GID = "GID";
        public const string AORD_OTYPE = "OT";
        public const string AORD_PIDX = "PIDX";
        
        public const string AORD_LOCX = "LX";
        public const string AORD_LOCY = "LY";
        public const string AORD_UGID = "UGID";
        public const string AORD_CGID = "CGID";
        public const string AORD_DILOCX = "DIX";
        public const string AORD_DILOCY = "DIY";
        public const string AORD_DFLOCX = "DFX";
        public const string AORD_DFLOCY = "DFY";
        public const string AORD_TILOCX = "TIX";
        public const string AORD_TILOCY = "TIY";
        public const string AORD_TCGID = "TCGID";

        public AOrd(uint unum) {
            gid_ = unum;
        }

        /// <summary>
        /// The copy keeps the same gid_, since gid_ is readonly and fixed by the constructor.
        /// </summary>
        public AOrd copy() {
            AOrd retVal = new AOrd(gid_);
            retVal.otype_ = otype_;
            retVal.pidx = pidx;
            retVal.tord.set(tord);
            return retVal;
        }
        
        public void set(AOrd s) {
            otype_ = s.otype_;
            pidx = s.pidx;
            tord.set(s.tord);
        }
        
        /// <summary>
        /// Only the target data is cleared. otype_ and pidx keep their values.
        /// </summary>
        public void clear() {
            tord.clear();
        }
        
        /// <summary>
        /// Reads the tag written by encode(output), and each attribute must be present. The order
        /// type comes back as the shared AIOrderType instance through getFromCode. Coordinates are
        /// parsed as int and cast to short, so a value outside the short range wraps.
        /// </summary>
        public AOrd(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAG);
            Dictionary<String,String> attributes = bin.getAttributes();
            gid_ = EncodeUtil.parseUInt(attributes[AORD_GID]);
            otype_ = AIOrderType.getFromCode(attributes[AORD_OTYPE]);
            pidx = EncodeUtil.parseInt(attributes[AORD_PIDX]);
            tord.loc.x = (short)EncodeUtil.parseInt(attributes[AORD_LOCX]);
            tord.loc.y = (short)EncodeUtil.parseInt(attributes[AORD_LOCY]);
            tord.dual.f_loc.x = (short)EncodeUtil.parseInt(attributes[AORD_DFLOCX]);
            tord.dual.f_loc.y = (short)EncodeUtil.parseInt(attributes[AORD_DFLOCY]);
            tord.dual.i_loc.x = (short)EncodeUtil.parseInt(attributes[AORD_DILOCX]);
            tord.dual.i_loc.y = (short)EncodeUtil.parseInt(attributes[AORD_DILOCY]);
            tord.trt.iloc.x = (short)EncodeUtil.parseInt(attributes[AORD_TILOCX]);
            tord.trt.iloc.y = (short)EncodeUtil.parseInt(attributes[AORD_TILOCY]);
            tord.trt.tcgid_ = EncodeUtil.parseUInt(attributes[AORD_TCGID]);
            tord.ugid_ = EncodeUtil.parseUInt(attributes[AORD_UGID]);
            tord.cgid_ = EncodeUtil.parseUInt(attributes[AORD_CGID]);
            bin.endTag(TAG);
        }
        
        public void encode(CEncodedObjectOutputBufferI output) {
            encode(TAG,output);
        }
        
        /// <summary>
        /// A caller can choose another tag name here, but the loading constructor only reads TAG.
        /// </summary>
        public void encode(string tag, CEncodedObjectOutputBufferI output) {
            output.openObject(tag);
            output.addAttr(AORD_GID,Convert.ToString(gid_));
            // The type is stored as its numeric value_, which getFromCode maps back on load.
            output.addAttr(AORD_OTYPE,Convert.ToString(otype_.value_));
            output.addAttr(AORD_PIDX,Convert.ToString(pidx));
            output.addAttr(AORD_LOCX,Convert.ToString(tord.loc.x));
            output.addAttr(AORD_LOCY,Convert.ToString(tord.loc.y));
            output.addAttr(AORD_DFLOCX,Convert.ToString(tord.dual.f_loc.x));
            output.addAttr(AORD_DFLOCY,Convert.ToString(tord.dual.f_loc.y));
            output.addAttr(AORD_DILOCX,Convert.ToString(tord.dual.i_loc.x));
            output.addAttr(AORD_DILOCY,Convert.ToString(tord.dual.i_loc.y));
            output.addAttr(AORD_TILOCX,Convert.ToString(tord.trt.iloc.x));
            output.addAttr(AORD_TILOCY,Convert.ToString(tord.trt.iloc.y));
            output.addAttr(AORD_TCGID,Convert.ToString(tord.trt.tcgid_));
            output.addAttr(AORD_UGID,Convert.ToString(tord.ugid_));
            output.addAttr(AORD_CGID,Convert.ToString(tord.cgid_));
            output.objectEnd();
        }
        
        /// <summary>
        /// Shows gid, type name and project index. For example, unit 12 with ARD_EXPLORE and pidx 3
        /// gives "[AORD: 12 - ARD_EXPLORE pid: 3".
        /// </summary>
        public override String ToString() {
            return "[AORD: "+Convert.ToString(gid_)+" - "+otype_.desc_+" pid: "+Convert.ToString(pidx);
        }
    }
}
