/*
 * A callback type whose event data carries a settable array of string arguments.
 */
using System;

namespace allano
{
    public delegate void JsBindingDelegate(JsBindingEventArgs e);

    public class JsBindingEventArgs : EventArgs
    {
        public string[] Args { get; set; }
        /// <summary>
        /// Keeps the array it is given, and a call with no arguments gives an empty array.
        /// </summary>
        public JsBindingEventArgs(params string[] _args) => Args = _args;

    }
}
