using System;
using System.Windows.Input;

namespace MT4WixBootstrapper.UI.Common
{
	/// <summary>
	/// A command made of two delegates. The pages set CanExecute once, so it raises no change.
	/// </summary>
	public class SimpleCommand : ICommand
	{
		private readonly Action<object> _execute;
		private readonly Predicate<object> _canExecute;

		public SimpleCommand(Action<object> execute, Predicate<object> canExecute)
		{
			_execute = execute;
			_canExecute = canExecute;
		}

		public event EventHandler CanExecuteChanged { add { } remove { } }

		public bool CanExecute(object parameter) => _canExecute(parameter);

		public void Execute(object parameter) => _execute(parameter);
	}
}
