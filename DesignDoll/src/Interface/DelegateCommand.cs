using System;
using System.Windows.Input;

namespace Interface
{
    /// <summary>
    /// Actionを実行するだけのコマンド（メニューアイテムとショートカットキーで共有）
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;

        //常に実行できるので発生しない
        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            Execute();
        }

        public void Execute()
        {
            execute();
        }
    }
}
