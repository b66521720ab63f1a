/*
 * Exposes the app info, path, configuration, lifetime and start-argument services as static
 * properties resolved from Container.Current.
 */
using Cvte;
using Cvte.Composition;
using Dss.Api.Interface;

namespace Dss.Api {
    public static class Service {
        /// <summary>
        /// Each read performs a fresh container lookup; nothing is cached here.
        /// </summary>
        public static IAppInfo       Info      => Container.Current.Get<IAppInfo>();
        public static IAppPath       Path      => Container.Current.Get<IAppPath>();
        public static IConfig        Config    => Container.Current.Get<IConfig>();
        public static IAppLife       AppLife   => Container.Current.Get<IAppLife>();
        public static IStartArgsParser StartArgs => Container.Current.Get<IStartArgsParser>();
    }
}
