// Stand-in for the game's AI SDK: the description of an AI for game setup, and its options.
using System.Collections.Generic;
using com.zennedex.empire.common.util.xml;

namespace com.zennedex.empire.common.game.hints {
    /// <summary>
    /// One entry: an AI's own description (its value is the version) or an option with its value.
    /// </summary>
    public class CDLLInfo {
        public readonly string key_;
        public readonly string name_;
        public readonly string description_;
        private string value_;

        public CDLLInfo(string key, string name, string description, string value) {
            key_ = key;
            name_ = name;
            description_ = description;
            value_ = value;
        }

        public string getValue() {
            return value_;
        }

        public void setValue(string value) {
            value_ = value;
        }

        public virtual CDLLInfo copy() {
            return new CDLLInfo(key_, name_, description_, value_);
        }
    }

    public class CDLLBoolHintInfo : CDLLInfo {
        public CDLLBoolHintInfo(string key, string name, string description, bool defaultValue)
            : base(key, name, description, EncodeUtil.makeBoolString(defaultValue)) {
        }

        public override CDLLInfo copy() {
            return new CDLLBoolHintInfo(key_, name_, description_, EncodeUtil.fromBoolString(getValue()));
        }
    }

    public class CDLLHints {
        private const string TAGS = "HINTS";
        private const string TAG = "HINT";

        public readonly CDLLInfo info_;
        public readonly Dictionary<string, CDLLInfo> hints_ = new Dictionary<string, CDLLInfo>();

        public CDLLHints(CDLLInfo info) {
            info_ = info;
        }

        public CDLLHints(CEncodedObjectInputBufferI bin) {
            bin.nextTag(TAGS);
            info_ = readInfo(bin.getAttributes());
            if (bin.hasChildren()) {
                bin.firstChild();
                while (!bin.reachedEndTag(TAGS)) {
                    bin.nextTag(TAG);
                    addInfo(readInfo(bin.getAttributes()));
                    bin.endTag(TAG);
                }
            }
            bin.endTag(TAGS);
        }

        public void addInfo(CDLLInfo info) {
            hints_[info.key_] = info;
        }

        /// <summary>
        /// The value of the option key, or null when there is no such option.
        /// </summary>
        public string getValue(string key) {
            if (!hints_.ContainsKey(key)) return null;
            return hints_[key].getValue();
        }

        public CDLLHints copy() {
            CDLLHints c = new CDLLHints(info_.copy());
            foreach (CDLLInfo i in hints_.Values) c.addInfo(i.copy());
            return c;
        }

        public void encode(CEncodedObjectOutputBufferI output) {
            output.openObject(TAGS);
            writeInfo(info_, output);
            foreach (CDLLInfo i in hints_.Values) {
                output.openObject(TAG);
                writeInfo(i, output);
                output.objectEnd();
            }
            output.objectEnd();
        }

        private static void writeInfo(CDLLInfo i, CEncodedObjectOutputBufferI output) {
            output.addAttr("KEY", i.key_);
            output.addAttr("NAME", i.name_);
            output.addAttr("DESC", i.description_);
            output.addAttr("VAL", i.getValue());
            output.addAttr("BOOL", EncodeUtil.makeBoolString(i is CDLLBoolHintInfo));
        }

        private static CDLLInfo readInfo(Dictionary<string, string> a) {
            if (EncodeUtil.fromBoolString(a["BOOL"]))
                return new CDLLBoolHintInfo(a["KEY"], a["NAME"], a["DESC"], EncodeUtil.fromBoolString(a["VAL"]));
            return new CDLLInfo(a["KEY"], a["NAME"], a["DESC"], a["VAL"]);
        }
    }
}
