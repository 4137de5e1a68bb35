/*
 * Wraps a delegate and an optional predicate as a WPF ICommand, and adds an on/off switch that can
 * disable the command whatever the predicate says. CanExecuteChanged is forwarded to
 * CommandManager.RequerySuggested, so changing the switch asks WPF to re-query every bound
 * command. The non-generic subclass fixes the parameter type to object.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace NGPR.Commands
{

	public class RelayCommand<T> : ICommand
	{
		#region Constructors

		/// <summary>
		/// Chained by both public constructors, so every command starts with the switch on.
		/// </summary>
		RelayCommand() { _isExecutable = true; }
		
		public RelayCommand(Action<T> execute)
			: this()
		{
			if (execute == null)
				throw new ArgumentNullException("execute");

			_execute = execute;
		}

		public RelayCommand(Action<T> execute, Predicate<T> canExecute)
			: this(execute)
		{
			_canExecute = canExecute;
		}

		#endregion // Constructors

		#region ICommand Members

		[DebuggerStepThrough]
		public bool CanExecute(object parameter)
		{
			// When the switch is off this returns false without calling the predicate; a missing
			// predicate counts as true.
			return _isExecutable && (_canExecute == null ? true : _canExecute((T)parameter));
		}

		public event EventHandler CanExecuteChanged
		{
			add
			{
				CommandManager.RequerySuggested += value;
			}
			remove
			{
				CommandManager.RequerySuggested -= value;
			}
		}

		public void Execute(object parameter)
		{
			_execute((T) parameter);
		}

		#endregion // ICommand Members

		#region Private Members
		readonly Predicate<T> _canExecute;
		readonly Action<T> _execute;
		private bool _isExecutable;

		#endregion // Private Members
		#region IsExecutable

		/// <summary>
		/// Gets/sets whether this command should be executable.
		/// </summary>
		public bool IsExecutable
		{
			get
			{
				// Reports the combined result of the switch and the predicate called with a null
				// parameter, not only the stored flag.
				return this.CanExecute(null);
			}
			set
			{
				// Requery is raised only on a real change, so setting the same value twice does no
				// extra work.
				if (_isExecutable != value)
				{
					_isExecutable = value;
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		#endregion // IsExecutable

	}



	public class RelayCommand : RelayCommand<object>
	{
        public RelayCommand(Action<object> execute) : base(execute)
        {
        }

        public RelayCommand(Action<object> execute, Predicate<object> canExecute) : base(execute, canExecute)
        {
        }
	}

}
