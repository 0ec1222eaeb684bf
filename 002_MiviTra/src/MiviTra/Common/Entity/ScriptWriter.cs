/*
 * StringWriter over a caller's StringBuilder that uses invariant culture and puts tab indentation
 * at the start of each line. Tabs are added at the first Write on a line, not at the newline, so
 * lines with no text get none.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace MiviTra.Common.Entity {
    internal sealed class ScriptWriter : StringWriter {
        
        internal int Indent {
            get {
                return indent;;
            }
            set {
                indent = value;;
            }
        }

        /// <summary>
        /// Starts at -1, so nothing is indented until Indent is set above zero.
        /// </summary>
        private int indent = -1;
        
        private bool atLineStart = true;
        
        public ScriptWriter(StringBuilder builder)
                : 
                base(builder, System.Globalization.CultureInfo.InvariantCulture) {
        }
        
        public override void Write(string value) {
            // Only the exact string "\r\n" counts as a line break here. Text with embedded
            // newlines does not reset atLineStart, so the lines after it are not indented.
            if ((value == "\r\n")) {
                base.WriteLine();
                this.atLineStart = true;
                return;
            }
            if (this.atLineStart) {
                // With Indent 2, Write("SELECT") at the start of a line produces two tabs followed
                // by SELECT.
                if ((indent > 0)) {
                    base.Write(new String('\t', indent));
                }
                this.atLineStart = false;
            }
            base.Write(value);
        }
        
        public override void WriteLine() {
            base.WriteLine();
            this.atLineStart = true;
        }
    }
}
