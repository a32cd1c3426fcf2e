// Stand-in for Prism.Commands from the Prism library, which is not served here.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);
        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Re-evaluates CanExecute whenever the named property of its owner changes.
        /// </summary>
        protected void Observe<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var owner = Expression.Lambda(member.Expression).Compile().DynamicInvoke() as INotifyPropertyChanged;
            if (owner != null)
            {
                owner.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == member.Member.Name)
                    {
                        RaiseCanExecuteChanged();
                    }
                };
            }
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        /// <summary>
        /// A null execute action is accepted here and fails only when the command runs. Prism's
        /// DelegateCommand throws ArgumentNullException at construction.
        /// </summary>
        public DelegateCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute ?? (() => true);
        }

        public override bool CanExecute(object parameter) => _canExecute();

        public override void Execute(object parameter) => _execute();

        public DelegateCommand ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute ?? (_ => true);
        }

        public override bool CanExecute(object parameter) => _canExecute((T)parameter);

        public override void Execute(object parameter) => _execute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }
    }
}
