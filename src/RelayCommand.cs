/*
 * Minimal ICommand that wraps a parameterless action and an optional predicate; CanExecute and
 * Execute both ignore the command parameter.
 */
using System;
using System.Windows.Input;

namespace JalbeNex
{
    /// <summary>
    /// 无参数的RelayCommand实现 - 适配XAML绑定
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        #region 构造函数

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute; // null = 始终可执行
        }

        #endregion

        #region ICommand接口实现

        /// <summary>
        /// Raised only by RaiseCanExecuteChanged and not linked to CommandManager, so bound
        /// controls refresh their enabled state only when that method is called after the
        /// predicate's inputs change.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// 判断命令是否可执行
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return _canExecute == null || _canExecute();
        }

        /// <summary>
        /// 执行命令
        /// </summary>
        public void Execute(object parameter)
        {
            // Does not consult CanExecute, so direct callers run the action even when the
            // predicate is false.
            _execute();
        }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 手动触发CanExecute重新评估
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
