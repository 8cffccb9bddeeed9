/*
 * A labelled group of named buttons, each mapped to a function that returns a coroutine
 * enumerator.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public struct SExtraControls
    {
        public string label;
        public Dictionary<string, Func<IEnumerator>> buttons;
    }
}
