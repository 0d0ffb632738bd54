// Stand-in for the game's AI SDK: the save buffers, reading and writing a tree of elements as XML
// through System.Xml.
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace com.zennedex.empire.common.util.xml {
    public interface CEncodedObjectOutputBufferI {
        void openObject(string tag);
        void addAttr(string name, string value);
        void objectEnd();
    }

    /// <summary>
    /// Walks the saved tree. nextTag takes the next element among the children being read,
    /// firstChild starts reading the children of the current element, and endTag leaves an element.
    /// </summary>
    public interface CEncodedObjectInputBufferI {
        void nextTag(string tag);
        Dictionary<string, string> getAttributes();
        bool hasChildren();
        void firstChild();
        bool reachedEndTag(string tag);
        void endTag(string tag);
    }

    public class CXmlOutputBuffer : CEncodedObjectOutputBufferI {
        private readonly XmlDocument doc_ = new XmlDocument();
        private XmlNode current_;

        public CXmlOutputBuffer() {
            current_ = doc_;
        }

        public void openObject(string tag) {
            XmlElement e = doc_.CreateElement(tag);
            current_.AppendChild(e);
            current_ = e;
        }

        public void addAttr(string name, string value) {
            ((XmlElement)current_).SetAttribute(name, value);
        }

        public void objectEnd() {
            current_ = current_.ParentNode;
        }

        public void save(string file) {
            doc_.Save(file);
        }
    }

    public class CXmlInputBuffer : CEncodedObjectInputBufferI {
        // Each level being read: the element whose children are read and the next child's index.
        private readonly List<XmlNode> parents_ = new List<XmlNode>();
        private readonly List<int> next_ = new List<int>();
        private XmlElement current_;

        public CXmlInputBuffer(string file) {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            parents_.Add(doc);
            next_.Add(0);
        }

        public void nextTag(string tag) {
            int top = parents_.Count - 1;
            List<XmlElement> children = elements(parents_[top]);
            if (next_[top] >= children.Count || children[next_[top]].Name != tag)
                throw new InvalidDataException("Saved game: expected <" + tag + "> in <" + parents_[top].Name + ">");
            current_ = children[next_[top]];
            next_[top]++;
        }

        public Dictionary<string, string> getAttributes() {
            Dictionary<string, string> attrs = new Dictionary<string, string>();
            foreach (XmlAttribute a in current_.Attributes) attrs[a.Name] = a.Value;
            return attrs;
        }

        public bool hasChildren() {
            return elements(current_).Count > 0;
        }

        public void firstChild() {
            parents_.Add(current_);
            next_.Add(0);
        }

        public bool reachedEndTag(string tag) {
            int top = parents_.Count - 1;
            return parents_[top].Name == tag && next_[top] >= elements(parents_[top]).Count;
        }

        /// <summary>
        /// Leaves the element tag: the level of its children if they were entered, else the
        /// element itself.
        /// </summary>
        public void endTag(string tag) {
            int top = parents_.Count - 1;
            if (parents_[top] == current_ || (parents_[top].Name == tag && top > 0)) {
                current_ = parents_[top] as XmlElement;
                parents_.RemoveAt(top);
                next_.RemoveAt(top);
            } else if (current_ == null || current_.Name != tag) {
                throw new InvalidDataException("Saved game: expected the end of <" + tag + ">");
            }
        }

        private static List<XmlElement> elements(XmlNode node) {
            List<XmlElement> list = new List<XmlElement>();
            foreach (XmlNode n in node.ChildNodes) {
                if (n is XmlElement) list.Add((XmlElement)n);
            }
            return list;
        }
    }
}
