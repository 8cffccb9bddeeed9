using System;

namespace Rentetor.Tools
{
    /// <summary>
    /// A scope that runs its action once, when disposed.
    /// </summary>
    public sealed class ActionScope : IDisposable
    {
        private Action _dispose;

        public ActionScope(Action dispose) => _dispose = dispose;

        public void Dispose()
        {
            _dispose?.Invoke();
            _dispose = null;
        }
    }
}
