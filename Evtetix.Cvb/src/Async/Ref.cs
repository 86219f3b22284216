using System;

namespace Evtetix.Cvb.Async
{
    /// <summary>
    /// Lets a lambda read and write a variable of its caller through a getter and a setter.
    /// </summary>
    internal sealed class Ref<T>
    {
        private readonly Func<T> _getter;
        private readonly Action<T> _setter;

        public Ref(Func<T> getter, Action<T> setter)
        {
            _getter = getter;
            _setter = setter;
        }

        public T Value
        {
            get { return _getter(); }
            set { _setter(value); }
        }
    }
}
