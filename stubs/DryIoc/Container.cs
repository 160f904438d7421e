// Replacement for DryIoc, which the package registry does not serve: only the members this plug-in calls,
// handing the work on to Microsoft.Extensions.DependencyInjection (constructor injection, singletons,
// transients that the provider tracks and disposes).
namespace DryIoc
{
    using System;

    using Microsoft.Extensions.DependencyInjection;

    public sealed class Reuse
    {
        public static readonly Reuse Singleton = new Reuse(ServiceLifetime.Singleton);

        private Reuse(ServiceLifetime lifetime) => this.Lifetime = lifetime;

        internal ServiceLifetime Lifetime { get; }
    }

    public sealed class Setup
    {
        private Setup()
        {
        }

        /// <summary>
        /// Microsoft.Extensions.DependencyInjection always allows disposable transients and tracks
        /// them for disposal, so both choices are what it does already.
        /// </summary>
        public static Setup With(Boolean allowDisposableTransient = false, Boolean trackDisposableTransient = false) => new Setup();
    }

    public class Container
    {
        private readonly IServiceCollection services = new ServiceCollection();

        private ServiceProvider provider;

        /// <summary>
        /// Without a reuse the service is transient: every resolve creates a new instance.
        /// </summary>
        public void Register<TService, TImplementation>(Reuse reuse = null, Setup setup = null)
            where TImplementation : class, TService
        {
            this.services.Add(new ServiceDescriptor(typeof(TService), typeof(TImplementation), reuse?.Lifetime ?? ServiceLifetime.Transient));
            this.provider = null;
        }

        public T Resolve<T>() => (this.provider ??= this.services.BuildServiceProvider()).GetRequiredService<T>();
    }
}
