/*
 * Declares a delegate type that sets a label's text to a string.
 */
using System.Windows.Forms;

namespace DependencyInst {
    public delegate void TextSetter(Label box, string val);
}
