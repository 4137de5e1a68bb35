/*
 * Base for the application's commands: it caches the CanExecute result for the last parameter and
 * raises CanExecuteChanged, through a WeakEvent, only when that cached value flips. Invalidation
 * is deferred: InvalidateCommand marks the command stale and queues it on a per-thread evaluator,
 * which re-evaluates all queued commands in one dispatcher callback at Input priority. A
 * CanExecute query for a stale command, or for one with a different parameter, evaluates at once.
 * Subclasses implement OnExecute and may override CanExecuteOverride, whose default requires
 * MainZone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using NGPR.Helpers;

namespace NGPR.Commands
{
    public abstract class BaseCommand : DependencyObject,
                                        ICommand
    {
        #region Variables

        /// <summary>
        /// The cached result that ICommand.CanExecute returns.
        /// </summary>
        private Boolean _canExecute;
        private WeakEvent<EventHandler> _canExecuteChangedWeakEvent;
        private Object _canExecuteParameter;
        /// <summary>
        /// Reference-type parameters are held weakly so that caching does not keep them alive;
        /// boxed value types go in _canExecuteParameter.
        /// </summary>
        private WeakReference _canExecuteParameterWeak;
        /// <summary>
        /// False while a re-evaluation is pending.
        /// </summary>
        private Boolean _isEvaluated;
        /// <summary>
        /// One evaluator per thread, because each one is bound to the dispatcher it was created
        /// with.
        /// </summary>
        [ThreadStatic] private static CommandDelayedEvaluator _evaluator;

        public MainWindow MainWindow;
        public Border MainZone;

        #endregion

        #region Constructors

        protected BaseCommand()
        {
            // Read once at construction; a command created before the main window exists keeps a
            // null MainZone, so the default CanExecuteOverride returns false.
            MainWindow = Application.Current.MainWindow as MainWindow;
            MainZone = MainWindow != null ? MainWindow.MainZone : null;
            _canExecuteChangedWeakEvent = new WeakEvent<EventHandler>();
            // Must be true first, because InvalidateCommand returns early for a command already
            // marked stale; this way the first evaluation is queued.
            _isEvaluated = true;
            InvalidateCommand(null);
        }

        #endregion

        #region ICommand Members

        public event EventHandler CanExecuteChanged
        {
            add { _canExecuteChangedWeakEvent.AddHandler(value); }
            remove { _canExecuteChangedWeakEvent.RemoveHandler(value); }
        }

        Boolean ICommand.CanExecute(Object parameter)
        {
            return CanExecuteInternal(parameter);
        }

        /// <summary>
        /// Checks CanExecute again, so a call while it is false does nothing; OnExecuted runs only
        /// after OnExecute.
        /// </summary>
        public void Execute(Object parameter)
        {
            if (!CanExecuteInternal(parameter)) return;
            OnExecute(parameter);
            OnExecuted(parameter);
        }

        #endregion

        #region Properties

        private Boolean CanExecute
        {
            get { return _canExecute; }
            set
            {
                // Listeners hear only real changes, not repeated evaluations with the same result.
                if (_canExecute == value) return;
                _canExecute = value;

                // 触发事件
                _canExecuteChangedWeakEvent.InvokeEventHandler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Null matches only when nothing is stored, value types are compared with Equals and
        /// reference types by identity against the weak target; a collected target matches no
        /// parameter.
        /// </summary>
        private Boolean AreParametersEquals(Object parameter)
        {
            if (parameter == null) return _canExecuteParameter == null && _canExecuteParameterWeak == null;
            if (_canExecuteParameter != null) return parameter.Equals(_canExecuteParameter);

            return _canExecuteParameterWeak != null && _canExecuteParameterWeak.Target == parameter;
        }

        /// <summary>
        /// A new parameter forces an immediate evaluation; the same parameter returns the cached
        /// value unless it was invalidated.
        /// </summary>
        private Boolean CanExecuteInternal(Object parameter)
        {
            // 如果已经评估过，参数变成其他的，重新评估
            if (_isEvaluated && !AreParametersEquals(parameter)) _isEvaluated = false;

            StoreParameter(parameter);

            if (!_isEvaluated) EvaluateCanExecute();

            return CanExecute;
        }

        protected virtual Boolean CanExecuteOverride(Object parameter)
        {
            return MainZone != null;
        }

        internal void EvaluateCanExecute()
        {
            // Makes the queued refresh a no-op for commands that a direct CanExecute query has
            // already evaluated.
            if (_isEvaluated) return;
            Object parameter = _canExecuteParameterWeak == null
                                   ? _canExecuteParameter
                                   : _canExecuteParameterWeak.Target;
            CanExecute = CanExecuteOverride(parameter);
            _isEvaluated = true;
        }

        public void InvalidateCommand()
        {
            // Throws when called from a thread other than the one that owns this object.
            Dispatcher.VerifyAccess();

            // Already pending, so it is already queued.
            if (!_isEvaluated) return;
            _isEvaluated = false;

            if (_evaluator == null)
            {
                _evaluator = new CommandDelayedEvaluator(Dispatcher);
            }
            _evaluator.QueueInvalidateCommand(this);
        }

        public void InvalidateCommand(Object parameter)
        {
            // Replaces the stored parameter only when it differs, so an equal value type keeps its
            // box and an identical reference keeps its WeakReference.
            if (!AreParametersEquals(parameter)) StoreParameter(parameter);

            InvalidateCommand();
        }

        protected abstract void OnExecute(Object parameter);

        protected virtual void OnExecuted(Object parameter)
        {
        }

        private void StoreParameter(Object parameter)
        {
            // 参数为空时
            if (parameter == null)
            {
                _canExecuteParameter = null;
                _canExecuteParameterWeak = null;
                return;
            }

            if (parameter.GetType().IsValueType)
            {
                _canExecuteParameter = parameter;
                _canExecuteParameterWeak = null;
            }
            else
            {
                _canExecuteParameter = null;
                _canExecuteParameterWeak = new WeakReference(parameter);
            }
        }

        #endregion

        #region Nested type: CommandDelayedEvaluator

        /// <summary>
        /// The HashSet drops duplicate invalidations, so each command is evaluated at most once per
        /// batch.
        /// </summary>
        private class CommandDelayedEvaluator
        {
            private readonly HashSet<BaseCommand> _commandQueue;
            private readonly Dispatcher _dispatcher;

            internal CommandDelayedEvaluator(Dispatcher dispatcher)
            {
                if (dispatcher == null) throw new ArgumentNullException("dispatcher");
                _dispatcher = dispatcher;
                _commandQueue = new HashSet<BaseCommand>();
            }

            private void DoRefresh()
            {
                foreach (BaseCommand command in _commandQueue) command.EvaluateCanExecute();

                _commandQueue.Clear();
            }

            internal void QueueInvalidateCommand(BaseCommand command)
            {
                _dispatcher.VerifyAccess();
                if (!_commandQueue.Add(command)) return;
                // A count of 1 means the set was empty before this add, so exactly one DoRefresh
                // is scheduled per batch and later additions join it.
                if (_commandQueue.Count == 1) _dispatcher.BeginInvoke(DispatcherPriority.Input,
                    new Action(DoRefresh));
            }
        }

        #endregion
    }
}
