// Stand-in for Caliburn.Micro's WPF part (only Caliburn.Micro.Core is served): runs Configure,
// then the startup hook, and shows the root view model through the window manager.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public abstract class BootstrapperBase
    {
        protected void Initialize()
        {
            Configure();
            IoC.GetInstance = GetInstance;
            IoC.GetAllInstances = GetAllInstances;
            IoC.BuildUp = BuildUp;
            Application.Current.Startup += OnStartup;
        }

        protected virtual void Configure() { }

        protected virtual object GetInstance(Type service, string key) { return Activator.CreateInstance(service); }

        protected virtual IEnumerable<object> GetAllInstances(Type service) { return new[] { GetInstance(service, null) }; }

        protected virtual void BuildUp(object instance) { }

        protected virtual void OnStartup(object sender, StartupEventArgs e) { }

        protected void DisplayRootViewFor<TViewModel>()
        {
            IoC.Get<IWindowManager>().ShowWindowAsync(IoC.GetInstance(typeof(TViewModel), null));
        }
    }
}
