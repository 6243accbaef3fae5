/*
 * Caliburn.Micro bootstrapper that wires a SimpleContainer and opens the shell. Initialize in the
 * constructor triggers Configure. The framework then resolves services through GetInstance,
 * GetAllInstances and BuildUp, which all delegate to the container. At startup the view for IShell
 * is shown as the root window.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;
using DradaTra.Interfaces;
using System.Windows;

namespace DradaTra
{
    public class AppBootstrapper : BootstrapperBase
    {
        private SimpleContainer container;

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            container = new SimpleContainer();

            // Singletons make every resolver share one window manager and one event aggregator.
            container.Singleton<IWindowManager, WindowManager>();
            container.Singleton<IEventAggregator, EventAggregator>();
            // PerRequest creates a new MainWindowViewModel on each IShell resolution.
            container.PerRequest<IShell, MainWindowViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // The IShell registration must exist, which Configure guarantees, or resolution fails
            // here.
            DisplayRootViewFor<IShell>();
        }
    }
}
