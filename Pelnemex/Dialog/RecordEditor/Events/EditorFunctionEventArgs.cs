/*
 * Carries the EditorFunction that an input requests, forwarded unchanged through EditorScreen's
 * FunctionRequest event.
 */
using System;

namespace Pelnemex.Dialog.RecordEditor.Events
{
    internal class EditorFunctionEventArgs : EventArgs
    {
        internal EditorFunctionEventArgs(EditorFunction function)
        {
            Function = function;
        }

        internal EditorFunction Function { get; private set; }
    }
}
