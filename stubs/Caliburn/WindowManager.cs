// Stand-in for Caliburn.Micro's WPF part (only Caliburn.Micro.Core is served): shows the window of
// a view model found by name (XxxViewModel -> XxxView), sets its DataContext and wires each named
// button to the view model's method of that name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }

    public class WindowManager : IWindowManager
    {
        /// <summary>
        /// Unlike Caliburn.Micro's WindowManager, this stub ignores context and settings, wires
        /// only named buttons to parameterless methods of the same name, and never activates the
        /// view model.
        /// </summary>
        public Task ShowWindowAsync(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            PlatformProvider.Current = new WindowPlatformProvider();
            var modelType = rootModel.GetType();
            var viewName = modelType.FullName.Replace("ViewModel", "View");
            var window = (Window)Activator.CreateInstance(modelType.Assembly.GetType(viewName, true));
            window.DataContext = rootModel;
            foreach (var button in Buttons(window))
            {
                var action = modelType.GetMethod(button.Name, Type.EmptyTypes);
                if (action != null)
                    button.Click += (s, e) => action.Invoke(rootModel, null);
            }
            (rootModel as IViewAware)?.AttachView(window);
            window.Show();
            return Task.FromResult(true);
        }

        private static IEnumerable<Button> Buttons(DependencyObject parent)
        {
            foreach (var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
            {
                if (child is Button button && !string.IsNullOrEmpty(button.Name))
                    yield return button;
                foreach (var inner in Buttons(child))
                    yield return inner;
            }
        }

        /// <summary>
        /// Lets Screen.TryCloseAsync close the window it is attached to.
        /// </summary>
        private class WindowPlatformProvider : IPlatformProvider
        {
            public bool InDesignMode => false;
            public bool PropertyChangeNotificationsOnUIThread => true;
            public void BeginOnUIThread(System.Action action) => Application.Current.Dispatcher.BeginInvoke(action);
            public Task OnUIThreadAsync(Func<Task> action) => Application.Current.Dispatcher.Invoke(action);
            public void OnUIThread(System.Action action) => Application.Current.Dispatcher.Invoke(action);
            public object GetFirstNonGeneratedView(object view) => view;
            /// <summary>
            /// These run the handler at once, where Caliburn's WPF provider waits for the view to
            /// load or lay out; dialogResult below is ignored.
            /// </summary>
            public void ExecuteOnFirstLoad(object view, Action<object> handler) => handler(view);
            public void ExecuteOnLayoutUpdated(object view, Action<object> handler) => handler(view);

            public Func<System.Threading.CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
            {
                return ct =>
                {
                    foreach (var window in views.OfType<Window>())
                        window.Close();
                    return Task.FromResult(true);
                };
            }
        }
    }
}
