/*
 * Defines the AI's order types as a fixed set of static instances, each with a numeric code and a
 * name. Each constructor call registers the instance in a list, in creation order, and in a
 * code-keyed map. getFromCode turns a saved code string back into the shared instance, so types
 * can be compared by reference.
 */
using System.Collections.Generic;

using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.newengine.ai.edie {    
    
    public class AIOrderType {
        /// <summary>
        /// These two collections are declared above the static instances, so textual initialization
        /// order creates them before any constructor adds to them.
        /// </summary>
        public static readonly List<AIOrderType> indexedList_ = new List<AIOrderType>();
        private static readonly Dictionary<int,AIOrderType> valueSet_ = new Dictionary<int, AIOrderType>();
        
        public readonly int value_;
        public readonly string desc_;
        
        /// <summary>
        /// Equals the number of types with codes 0 through 17. ARD_NONE is not counted.
        /// </summary>
        public const int N_ARD = 18;

        public AIOrderType(int value,string desc) {
            value_ = value;
            desc_ = desc;
            indexedList_.Add(this);
            // A repeated code makes Dictionary.Add throw ArgumentException.
            valueSet_.Add(value_,this);
        }
        
        public static AIOrderType getFromCode(string code)
        {
            int i = EncodeUtil.parseInt(code);
            // A code with no registered type throws KeyNotFoundException.
            return valueSet_[i];
        }
        
        public static readonly AIOrderType ARD_EXPLORE = new AIOrderType(0,"ARD_EXPLORE");
        public static readonly AIOrderType ARD_ATTUNIT = new AIOrderType(1,"ARD_ATTUNIT");
        public static readonly AIOrderType ARD_ATTCITY = new AIOrderType(2,"ARD_ATTCITY");
        public static readonly AIOrderType ARD_REPAIR = new AIOrderType(3,"ARD_REPAIR");

        public static readonly AIOrderType ARD_TR_WAIT = new AIOrderType(4,"ARD_TR_WAIT");
        public static readonly AIOrderType ARD_AR_LOAD = new AIOrderType(5,"ARD_AR_LOAD");
        public static readonly AIOrderType ARD_MOVELOC = new AIOrderType(6,"ARD_MOVELOC");
        public static readonly AIOrderType ARD_MOVEUNI = new AIOrderType(7,"ARD_MOVEUNI");

        public static readonly AIOrderType ARD_TRANS = new AIOrderType(8,"ARD_TRANS");
        public static readonly AIOrderType ARD_TR_TGT = new AIOrderType(9,"ARD_TR_TGT");
        public static readonly AIOrderType ARD_ABASE = new AIOrderType(10,"ARD_ABASE");
        public static readonly AIOrderType ARD_AR_COAST = new AIOrderType(11,"ARD_AR_COAST");

        public static readonly AIOrderType ARD_TR_COAST = new AIOrderType(12,"ARD_TR_COAST");
        public static readonly AIOrderType ARD_PATROL = new AIOrderType(13,"ARD_PATROL");
        public static readonly AIOrderType ARD_DISBAND = new AIOrderType(14,"ARD_DISBAND");
        public static readonly AIOrderType ARD_RANDOM = new AIOrderType(15,"ARD_RANDOM");
        
        public static readonly AIOrderType ARD_SUBMERGE = new AIOrderType(16,"ARD_SUBMERGE");
        public static readonly AIOrderType ARD_SURFACE = new AIOrderType(17,"ARD_SURFACE");

        /// <summary>
        /// Its code is 255, not 18, so its position in indexedList_ (18) differs from its value.
        /// For every other type, position and value match.
        /// </summary>
        public static readonly AIOrderType ARD_NONE = new AIOrderType(255,"ARD_NONE");
    }
}
