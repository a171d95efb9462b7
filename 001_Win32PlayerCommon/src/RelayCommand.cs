/*
 * Adapts a parameterless Action to ICommand, ignoring the command parameter. An optional predicate
 * gates CanExecute, and callers raise CanExecuteChanged through OnCanExecuteChanged when the
 * predicate's inputs change.
 */
using System;
using System.Windows.Input;

namespace Win32Player.Common
{
    /// <summary>
    /// 没有带参数的事件命令方式，主要是绑定按钮
    /// </summary>
    public  class RelayCommand : ICommand,ICommandCanExecuteChanged
    {
       private Action Action;
        public RelayCommand(Action action, Func<bool> canaction = null)
        {
            this.Action = action;
            this.CanAction = canaction;
        }
        private Func<bool> CanAction;
        public bool CanExecute(object parameter)
        {
            // With no predicate, the command is always executable.
            return CanAction==null|| CanAction();
        }
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            Action();
        }
        public void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }
    }
}
