using System;
using System.Collections;

namespace Rentetor.MetalSlug.Bosses.JupiterKing
{
    public struct SAttackChoice
    {
        public string name;
        public System.Func<IEnumerator> prepare;
        public System.Func<IEnumerator> perform;

        public SAttackChoice(string name, Func<IEnumerator> prepare, Func<IEnumerator> perform)
        {
            this.name = name;
            this.prepare = prepare;
            this.perform = perform;
        }
    }
}
