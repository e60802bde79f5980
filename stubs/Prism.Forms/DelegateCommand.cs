// Stand-in for the Prism.Forms package (not served here): commands for the views to bind.
// Execute runs the action whatever CanExecute says, as Prism's does.
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;
        Func<bool> _canExecute = () => true;

        public event EventHandler CanExecuteChanged;

        bool ICommand.CanExecute(object parameter) => _canExecute();

        void ICommand.Execute(object parameter) => Execute(parameter);

        protected abstract void Execute(object parameter);

        /// <summary>
        /// CanExecute follows the bool property the expression reads, e.g. () => CanNavigate, and
        /// CanExecuteChanged is raised when its owner reports that property changed.
        /// </summary>
        protected void Observe(Expression<Func<bool>> canExecuteExpression)
        {
            _canExecute = canExecuteExpression.Compile();
            var member = (MemberExpression)canExecuteExpression.Body;
            // The owner is read once here; Prism's observer follows the whole property path and
            // also notices an owner replaced later.
            var owner = Expression.Lambda(member.Expression).Compile().DynamicInvoke() as INotifyPropertyChanged;
            if (owner != null)
            {
                owner.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == member.Member.Name)
                        RaiseCanExecuteChanged();
                };
            }
        }

        /// <summary>
        /// Private here; Prism's RaiseCanExecuteChanged is public.
        /// </summary>
        void RaiseCanExecuteChanged()
        {
            if (_synchronizationContext != null && _synchronizationContext != SynchronizationContext.Current)
                _synchronizationContext.Post(_ => CanExecuteChanged?.Invoke(this, EventArgs.Empty), null);
            else
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _executeMethod;

        public DelegateCommand(Action executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public void Execute() => _executeMethod();

        protected override void Execute(object parameter) => _executeMethod();

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            Observe(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _executeMethod;

        /// <summary>
        /// Prism throws for a null action or a non-nullable T; this constructor checks neither.
        /// </summary>
        public DelegateCommand(Action<T> executeMethod)
        {
            _executeMethod = executeMethod;
        }

        public void Execute(T parameter) => _executeMethod(parameter);

        protected override void Execute(object parameter) => _executeMethod((T)parameter);

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            Observe(canExecuteExpression);
            return this;
        }
    }
}
