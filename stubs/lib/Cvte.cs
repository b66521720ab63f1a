// 替身：Cvte.Composition 与 Cvte.Windows（CVTE 内部库，无公开包）。只实现本项目调用到的成员：
// Container 保存宿主登记的实例并按类型交还；OtherInstanceStartedUpEventArgs 只是事件参数。
using System;
using System.Collections.Generic;

namespace Cvte.Composition
{
    public class Container
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static Container Current { get; } = new Container();

        public void Register<T>(T instance)
        {
            lock (_instances)
            {
                _instances[typeof(T)] = instance;
            }
        }

        public T Get<T>()
        {
            lock (_instances)
            {
                return _instances.TryGetValue(typeof(T), out var instance) ? (T)instance : default(T);
            }
        }
    }
}

namespace Cvte.Windows
{
    public class OtherInstanceStartedUpEventArgs : EventArgs
    {
    }
}
