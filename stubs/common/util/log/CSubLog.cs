// Stand-in for the game's AI SDK: a log. The root log collects the lines of its child logs and
// appends them to its file on flush; level 0 writes nothing.
using System;
using System.IO;
using System.Text;

namespace com.zennedex.empire.common.util.log {
    public class CSubLog {
        private readonly string name_;
        private readonly CSubLog parent_;
        private readonly string file_;
        private readonly StringBuilder lines_ = new StringBuilder();

        /// <summary>
        /// The root log of a player, written to file when level is above 0.
        /// </summary>
        public CSubLog(string file, int level) {
            name_ = Path.GetFileNameWithoutExtension(file);
            file_ = level > 0 ? file : null;
        }

        public CSubLog(string name, CSubLog parent) {
            name_ = name;
            parent_ = parent;
        }

        public void info(string msg) {
            write(name_ + ": " + msg);
        }

        public void info(Exception ex) {
            write(name_ + ": " + ex);
        }

        private void write(string line) {
            if (parent_ != null) parent_.write(line);
            else if (file_ != null) lines_.AppendLine(line);
        }

        public void flush() {
            if (file_ == null || lines_.Length == 0) return;
            File.AppendAllText(file_, lines_.ToString());
            lines_.Clear();
        }
    }
}
