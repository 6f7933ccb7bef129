// Replacement for MvvmCross's view models, commands and navigation requests (MvvmCross is not
// served by any registry here). ShowViewModel and Close hand the request to the platform's view
// dispatcher; the platform loads the new view model with MvxViewModelLoader.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross.Core.Views;
using MvvmCross.Platform;

namespace MvvmCross.Core.ViewModels
{
    public abstract class MvxViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void Start()
        {
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Subscribers are views, so the event is raised on the UI thread when a platform is
        /// running.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            Action avisar = () => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (Mvx.TryResolve<IMvxViewDispatcher>(out var dispatcher))
                dispatcher.RequestMainThreadAction(avisar);
            else
                avisar();
        }

        /// <summary>
        /// The public properties of parameterValuesObject become the values of the new view
        /// model's Init parameters, matched by name.
        /// </summary>
        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : MvxViewModel
        {
            var valores = new Dictionary<string, object>();
            if (parameterValuesObject != null)
            {
                foreach (var propriedade in parameterValuesObject.GetType().GetProperties())
                    valores[propriedade.Name] = propriedade.GetValue(parameterValuesObject);
            }

            return Mvx.Resolve<IMvxViewDispatcher>().ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), valores));
        }

        protected bool Close(MvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewDispatcher>().Close(viewModel);
        }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IDictionary<string, object> parameterValues)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterValues;
        }

        public Type ViewModelType { get; private set; }

        public IDictionary<string, object> ParameterValues { get; private set; }
    }

    public static class MvxViewModelLoader
    {
        /// <summary>
        /// Creates the view model, calls its Init with the request's values (a missing value
        /// passes the parameter's default, a value of another type is converted from its text),
        /// then Start.
        /// </summary>
        public static MvxViewModel LoadViewModel(MvxViewModelRequest request)
        {
            var viewModel = (MvxViewModel)Activator.CreateInstance(request.ViewModelType);

            var init = request.ViewModelType.GetMethods().FirstOrDefault(m => m.Name == "Init");
            if (init != null)
            {
                var argumentos = init.GetParameters()
                    .Select(p => Converter(request.ParameterValues.TryGetValue(p.Name, out var valor) ? valor : null, p.ParameterType))
                    .ToArray();
                init.Invoke(viewModel, argumentos);
            }

            viewModel.Start();
            return viewModel;
        }

        private static object Converter(object valor, Type tipo)
        {
            if (valor == null)
                return tipo.IsValueType ? Activator.CreateInstance(tipo) : null;
            if (tipo.IsInstanceOfType(valor))
                return valor;
            if (tipo.IsEnum)
                return Enum.Parse(tipo, valor.ToString());
            return Convert.ChangeType(valor.ToString(), tipo, CultureInfo.InvariantCulture);
        }
    }

    public abstract class MvxApplication
    {
        public Type AppStart { get; private set; }

        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : MvxViewModel
        {
            AppStart = typeof(TViewModel);
        }
    }

    public class MvxCommand : MvxCommand<object>
    {
        public MvxCommand(Action execute) : base(_ => execute())
        {
        }

        public void Execute()
        {
            Execute(null);
        }
    }

    public class MvxCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged
        {
            add { }
            remove { }
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }
    }
}

namespace MvvmCross.Core.Views
{
    /// <summary>
    /// The platform's navigation: opens the view of a requested view model and closes the view of
    /// a view model.
    /// </summary>
    public interface IMvxViewDispatcher : MvvmCross.Platform.Core.IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvvmCross.Core.ViewModels.MvxViewModelRequest request);

        bool Close(MvvmCross.Core.ViewModels.MvxViewModel viewModel);
    }
}
