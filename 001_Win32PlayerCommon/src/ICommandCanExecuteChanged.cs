namespace Win32Player.Common
{
    /// <summary>
    /// 以事件方式
    /// 将命令是否能执行通知给界面上的按钮等控件
    /// 通知的操作主动权在于使用方
    /// 命令对象是否能执行，需要在数据内容有更改的时候，立刻通知界面
    /// </summary>
    public interface ICommandCanExecuteChanged {
        /// <summary>
        /// 此命令是否能执行的改变应当由调用方 来触发改消息
        /// </summary>
        void OnCanExecuteChanged();
    }
}
