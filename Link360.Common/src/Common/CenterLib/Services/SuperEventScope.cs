using System;

namespace Link360.Common.Common.CenterLib.Services
{
    /// <summary>
    /// The scope of an analytics super event: a group of related events that ends when the scope
    /// is disposed. The end action runs once, however often Dispose is called.
    /// </summary>
    public sealed class SuperEventScope : IDisposable
    {
        private Action _onEnd;

        public SuperEventScope(string name, Action onEnd)
        {
            Name = name;
            _onEnd = onEnd;
        }

        public string Name { get; }

        public void Dispose()
        {
            var onEnd = _onEnd;
            _onEnd = null;
            onEnd?.Invoke();
        }
    }
}
