// Stand-in for Autofac.Extras.Quartz: registers the Quartz scheduler in Autofac and has it create each job in its own lifetime scope.
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Impl;
using Quartz.Spi;

namespace Autofac.Extras.Quartz
{
    /// <summary>
    /// Registers ISchedulerFactory (Quartz's standard factory, configured by <see cref="ConfigurationProvider"/> when set)
    /// and the scheduler it makes (IScheduler, single instance), whose jobs come from the container.
    /// </summary>
    public class QuartzAutofacFactoryModule : Module
    {
        public const string LifetimeScopeName = "quartz.job";

        /// <summary>Quartz properties; null uses Quartz's defaults.</summary>
        public Func<IComponentContext, NameValueCollection> ConfigurationProvider { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            builder.Register(c => new AutofacJobFactory(c.Resolve<ILifetimeScope>(), LifetimeScopeName))
                .AsSelf().As<IJobFactory>().SingleInstance();
            builder.Register<ISchedulerFactory>(c =>
                {
                    var properties = ConfigurationProvider?.Invoke(c);
                    return properties == null ? new StdSchedulerFactory() : new StdSchedulerFactory(properties);
                })
                .SingleInstance();
            builder.Register(c =>
                {
                    var scheduler = c.Resolve<ISchedulerFactory>().GetScheduler().ConfigureAwait(false).GetAwaiter().GetResult();
                    scheduler.JobFactory = c.Resolve<AutofacJobFactory>();
                    return scheduler;
                })
                .As<IScheduler>().SingleInstance();
        }
    }

    /// <summary>Registers every concrete IJob type of the given assemblies.</summary>
    public class QuartzAutofacJobsModule : Module
    {
        private readonly Assembly[] _assemblies;

        public QuartzAutofacJobsModule(params Assembly[] assemblies)
        {
            _assemblies = assemblies ?? throw new ArgumentNullException(nameof(assemblies));
        }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterAssemblyTypes(_assemblies)
                .Where(t => typeof(IJob).IsAssignableFrom(t) && !t.IsAbstract && t.IsClass)
                .AsSelf().InstancePerLifetimeScope();
        }
    }

    /// <summary>Makes each fired job in a new lifetime scope and disposes the scope when Quartz returns the job.</summary>
    public class AutofacJobFactory : IJobFactory
    {
        private readonly ILifetimeScope _lifetimeScope;
        private readonly object _scopeTag;
        private readonly ConcurrentDictionary<object, ILifetimeScope> _runningJobs = new ConcurrentDictionary<object, ILifetimeScope>();

        public AutofacJobFactory(ILifetimeScope lifetimeScope, object scopeTag)
        {
            _lifetimeScope = lifetimeScope ?? throw new ArgumentNullException(nameof(lifetimeScope));
            _scopeTag = scopeTag;
        }

        public IJob NewJob(TriggerFiredBundle bundle, IScheduler scheduler)
        {
            var jobType = bundle.JobDetail.JobType;
            var scope = _lifetimeScope.BeginLifetimeScope(_scopeTag);
            try
            {
                var job = (IJob)scope.Resolve(jobType);
                _runningJobs[job] = scope;
                return job;
            }
            catch (Exception ex)
            {
                scope.Dispose();
                throw new SchedulerConfigException($"Failed to instantiate Job '{bundle.JobDetail.Key}' of type '{jobType}'", ex);
            }
        }

        public void ReturnJob(IJob job)
        {
            if (job != null && _runningJobs.TryRemove(job, out var scope))
                scope.Dispose();
        }
    }
}
