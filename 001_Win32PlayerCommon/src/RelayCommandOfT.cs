/*
 * Typed relay command: the object parameter is converted to T before it reaches the action or the
 * optional predicate.
 */
using System;
using System.Windows.Input;

namespace Win32Player.Common
{
    /// <summary>
    /// 带泛型参数
    /// </summary>
    public  class RelayCommand<T> : ICommand,ICommandCanExecuteChanged
    {
        private Action<T> Action;
        public RelayCommand(Action<T> action, Func<T, bool> canaction = null)
        {
            this.Action = action;
            this.CanAction = canaction;
        }
        private Func<T, bool> CanAction;
        public bool CanExecute(object parameter)
        {
            return CanAction==null|| CanAction(Convert(parameter));
        }
        public event EventHandler CanExecuteChanged;

        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
        public void Execute(object parameter)
        {
            Action(Convert(parameter));
        }
        private T Convert(object parameter)
        {
            if (typeof(T).IsValueType)
            {
            // Value types go through ChangeType, so a string parameter "5" becomes int 5 for a
            // RelayCommand<int>.
            return  (T)System.Convert.ChangeType(parameter, typeof(T));
            }
            // Reference types are cast directly: null passes through, and a parameter of an
            // unrelated type throws InvalidCastException.
            return (T)parameter;
        }
       
    }
}
