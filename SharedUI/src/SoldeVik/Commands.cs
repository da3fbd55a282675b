/*
 * Defines command objects for WPF bindings that pass the bound parameter to a typed delegate after
 * checking the parameter can be cast to T. The generic classes hold the logic, and the two sealed
 * object-typed classes only forward their constructors. Both kinds hook CanExecuteChanged to
 * CommandManager.RequerySuggested, so WPF re-asks CanExecute on its own requery passes. The async
 * kind sets a running flag while its task is pending and asks for a requery when the task ends.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace SharedUI.SoldeVik;

public sealed class UICommand: UICommand<object>
{
  public UICommand(Action<object> execute) : base(execute) {}

  public UICommand(Action<object> execute, Predicate<object> canExecute): base(execute, canExecute) {}
}

public class UICommand<T>: ICommand
{
  /// <summary>
  /// Never assigned, so it always holds default(T); the `_d is null` tests are true only when T can
  /// hold null.
  /// </summary>
  private readonly T            _d;
  private readonly Action<T>    _ex;
  private readonly Predicate<T> _canEx;

  public UICommand(Action<T> execute)
  {
    _ex = execute;
  }

  public UICommand(Action<T> execute, Predicate<T> canExecute)
  {
    _ex    = execute;
    _canEx = canExecute;
  }

  /// <summary>
  /// With no predicate the parameter type is not checked here, though Execute still checks it.
  /// </summary>
  public bool CanExecute(object parameter)
  {
    if(_canEx == null)
      return true;
    // A null parameter passes only when T can hold null; for UICommand<int>, null gives false, and
    // the predicate is never called.
    return (parameter is T || (_d is null && parameter == null)) && _canEx((T)parameter);
  }

  public void Execute(object parameter)
  {
    // A parameter of the wrong type is ignored silently rather than throwing.
    if(parameter is T || (_d is null && parameter == null))
      _ex((T)parameter);
  }

  public event EventHandler CanExecuteChanged
  {
    add => CommandManager.RequerySuggested    += value;
    remove => CommandManager.RequerySuggested -= value;
  }
}

public sealed class UICommandSemiAsync: UICommandSemiAsync<object>
{
  public UICommandSemiAsync(Func<object, Task> execute) : base(execute, null, true) {}

  public UICommandSemiAsync(Func<object, Task> execute, bool continueOnCapturedContext) : this(execute, null, continueOnCapturedContext) {}

  public UICommandSemiAsync(Func<object, Task> execute, Predicate<object> canExecute) : this(execute, canExecute, true) {}

  public UICommandSemiAsync(Func<object, Task> execute, Predicate<object> canExecute, bool continueOnCapturedContext)
    : base(execute, canExecute, continueOnCapturedContext) {}
}

public class UICommandSemiAsync<T>: ICommand
{
  /// <summary>
  /// Blocks re-entry: set before the action is awaited and cleared in finally, so it also resets
  /// when the action throws.
  /// </summary>
  private          bool          _isExecuting;
  private readonly bool          _continueOnCapturedContext;
  private readonly T             _d;
  private readonly Func<T, Task> _ex;
  private readonly Predicate<T>  _canEx;

  public UICommandSemiAsync(Func<T, Task> execute) : this(execute, null, true) {}

  public UICommandSemiAsync(Func<T, Task> execute, bool continueOnCapturedContext) : this(execute, null, continueOnCapturedContext) {}

  public UICommandSemiAsync(Func<T, Task> execute, Predicate<T> canExecute) : this(execute, canExecute, true) {}

  public UICommandSemiAsync(Func<T, Task> execute, Predicate<T> canExecute, bool continueOnCapturedContext)
  {
    _ex                        = execute;
    _canEx                     = canExecute;
    _continueOnCapturedContext = continueOnCapturedContext;
  }

  public bool CanExecute(object parameter)
  {
    if(_canEx == null && !_isExecuting)
      return true;
    // Reached while running even with no predicate; `!_isExecuting` is false then and
    // short-circuits, so the null predicate is not called.
    return (parameter is T || (_d is null && parameter == null)) && !_isExecuting && _canEx((T)parameter);
  }

  /// <summary>
  /// Returns at once while a run is pending, so a double click cannot start the action twice.
  /// </summary>
  public async void Execute(object parameter)
  {
    if(_isExecuting)
      return;
    if(parameter is T || (_d is null && parameter == null))
      await ExecuteAsync((T)parameter).ConfigureAwait(_continueOnCapturedContext);
  }

  public async Task ExecuteAsync(T parameter)
  {
    if(_isExecuting)
      return;
    _isExecuting = true;
    try
    {
      await _ex(parameter).ConfigureAwait(_continueOnCapturedContext);
    }
    finally
    {
      _isExecuting = false;
      // Lets bound controls re-ask CanExecute after the run ends; otherwise they could stay
      // disabled until the next input.
      CommandManager.InvalidateRequerySuggested();
    }
  }

  public event EventHandler CanExecuteChanged
  {
    add => CommandManager.RequerySuggested    += value;
    remove => CommandManager.RequerySuggested -= value;
  }
}
