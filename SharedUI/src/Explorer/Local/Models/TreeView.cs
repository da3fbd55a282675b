/*
 * Holds the top level of the local folder tree and the commands that act on its SelectedItem. The
 * constructor seeds three roots: Desktop, Libraries and a Computer root whose Path is the marker
 * text "Computer". Refresh runs on a background task, calls SearchItem with the path from the
 * Computer root, stores the result in SelectedItem and then invokes the callback. Copy, cut and
 * drag-and-drop put the selected Path on a DataObject tagged "local". Paste, Ctrl+V and drop hand
 * the data to BaseModel, and ICreate pauses BaseModel's file system monitor while it makes a new
 * entry.
 */
using SharedUI.Explorer.Base;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using SharedUI.SoldeVik;
using System.IO;
using SharedUI.Internal;
using SharedUI.Tools;

namespace SharedUI.Explorer.Local.Models
{
	public sealed class TreeView : TreeViewBase<TreeView, TreeViewItem>, IDisposable
	{
		bool _disposed;
		/// <summary>
		/// Source for the Refresh in progress; Refresh and Dispose cancel through it, and the
		/// Refresh task sets it back to null when done.
		/// </summary>
		CancellationTokenSource _cts;


		ICommand _iCopy;
		ICommand _iCreate;
		ICommand _iCut;
		ICommand _iDelete;
		ICommand _iOnDrop;
		ICommand _iOnKeyDown;
		ICommand _iPaste;
		ICommand _iProperties;

		/// <summary>
		/// Serializes Refresh tasks, so a new search waits until a cancelled one has left the lock.
		/// </summary>
		readonly object syncReader = new object();

		public TreeView(ExplorerModel basemodel)
		{
			BaseModel = basemodel;

			lock (ElementsSyncObject)
			{
				Elements.Add(new TreeViewItem("Desktop", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), this));
				Elements.Add(new TreeViewItem("Libraries", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Roaming", "Microsoft", "Windows", "Libraries"), this));
				Elements.Add(new TreeViewItem("Computer", "Computer", this));
			}
		}

		internal ExplorerModel BaseModel { get; private set; }

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				try
				{
					// Cancels only a live source. A null or already cancelled one is skipped, and
					// a source disposed meanwhile by Refresh is caught.
					if (!(_cts?.IsCancellationRequested ?? true)) _cts?.Cancel();
				}
				catch (ObjectDisposedException) { }
			}
			GC.SuppressFinalize(this);
		}

		internal TreeViewItem SearchRoot()
		{
			// Returns the existing root whose Path is "Computer", or creates and adds a new one
			// when none is found.
			foreach (var el in Elements)
				if (el?.Path == "Computer")
					return el;

			var x = new TreeViewItem("Computer", "Computer", this);
			lock (ElementsSyncObject)
				Elements.Add(x);
			return x;
		}

		internal void SetBusy(bool mode)
		{
			IsBusy = mode;
		}

		public override void Refresh(string path, Action<CancellationToken> callback)
		{
			if (string.IsNullOrEmpty(path)) throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));

			// Captures the current source before the task starts, so it is the busy previous
			// search that gets cancelled, not the one about to be created.
			var cts = _cts;
			if (IsBusy)
			{
				try { cts?.Cancel(); }
				catch (ObjectDisposedException) { }
			}

			Task.Factory.StartNew(() =>
			{
				lock (syncReader)
				{
					IsBusy = true;

					using (_cts = new CancellationTokenSource())
					{
						SelectedItem = SearchItem(path, SearchRoot(), true, StringComparison.OrdinalIgnoreCase, _cts.Token);

						// A cancelled search skips the callback and leaves IsBusy unchanged.
						if (!_cts.IsCancellationRequested)
						{
							callback?.Invoke(_cts.Token);
							IsBusy = false;
						}
					}
					_cts = null;
				}
			}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}

		#region Public Overrides Commands

		public override ICommand ICopy => _iCopy ?? (_iCopy = new UICommand(p =>
		{
			if (SelectedItem != null)
			{
				var dataObject = new DataObject();

				// Stores the Copy effect; ICut stores Move instead, which is the only difference
				// between the two commands.
				dataObject.SetData(DragDropEffects.Copy);
				dataObject.SetData(DataFormats.Text, "local");
				dataObject.SetData(DataFormats.FileDrop, new[] { SelectedItem.Path });

				Clipboard.Clear();
				Clipboard.SetDataObject(dataObject);
			}
		}));

		public override ICommand ICreate => _iCreate ?? (_iCreate = new UICommand<CreationMode>(p =>
		{
			if (SelectedItem != null)
			{
				var b = false;
				var newPath = string.Empty;
				// Stops the file system monitor while creating; each exit below restarts it on the
				// selected path.
				BaseModel.StopFileSystemMonitor();

				try
				{
					switch (p)
					{
						case CreationMode.Directory:
							// The localized default name inside the selected folder goes through
							// CheckFreeLocalPath, and the result is created; Exists then sets b.
							newPath = Directory.CreateDirectory(Helper.CheckFreeLocalPath(System.IO.Path.Combine(SelectedItem.Path, Helper.GetString("explorer_pre_def_new_folder")))).FullName;
							b = Directory.Exists(newPath);
							break;
						case CreationMode.Symlink:
							BaseModel.StartFileSystemMonitor(SelectedItem.Path);
							return;
						case CreationMode.TXT:
							using (File.Create(newPath = Helper.CheckFreeLocalPath(System.IO.Path.Combine(SelectedItem.Path, Helper.GetString("explorer_pre_def_new_txt"))))) { }
							b = File.Exists(newPath);
							break;
						default:
							BaseModel.StartFileSystemMonitor(SelectedItem.Path);
							return;
					}
				}
				catch (ArgumentNullException) { }
				catch (DirectoryNotFoundException) { }
				catch (IOException) { }
				catch (UnauthorizedAccessException) { }

				if (b)
				{
					if (p == CreationMode.Directory)
					{
						// Reloads the children so the new folder appears, then selects it and
						// starts rename mode on the UI thread through SynchronizationContext.Send.
						SelectedItem.Refresh(CancellationToken.None);

						foreach (var item in SelectedItem.Children)
						{
							if (item != null && item.Path == newPath)
							{
								SynchronizationContext.Send(x =>
								{
									item.IsSelected = true;
									item.IsRename = true;
								}, null);

								break;
							}
						}
					}
				}
				else
				{
					// Any failure, including a caught exception that left b false, shows the same
					// generic error.
					MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
				}

				BaseModel.StartFileSystemMonitor(SelectedItem.Path);
			}
		}));

		public override ICommand ICut => _iCut ?? (_iCut = new UICommand(p =>
		{
			if (SelectedItem != null)
			{
				var dataObject = new DataObject();

				dataObject.SetData(DragDropEffects.Move);
				dataObject.SetData(DataFormats.Text, "local");
				dataObject.SetData(DataFormats.FileDrop, new[] { SelectedItem.Path });

				Clipboard.Clear();
				Clipboard.SetDataObject(dataObject);
			}
		}));

		public override ICommand IDelete => _iDelete ?? (_iDelete = new UICommand<string>(p =>
		{
			if (SelectedItem != null)
			{
				var temp_shift_key = false;
				// A null parameter takes the live Shift state; a string is parsed as a bool,
				// falling back to false. The flag is passed to Shell.Delete.
				if (p == null)
					temp_shift_key = Helper.IsShiftPressed;
				else if (!bool.TryParse(p, out temp_shift_key))
					temp_shift_key = false;

				Shell.Delete(new[] { SelectedItem.Path }, temp_shift_key);
			}
		}));

		public override ICommand IOnDrop => _iOnDrop ?? (_iOnDrop = new UICommand<DragEventArgs>(p =>
		{
			if (SelectedItem != null)
			{
				var dataObject = p?.Data as DataObject;
				if (dataObject != null && dataObject.ContainsFileDropList())
				{
					var path = SelectedItem.Path;
					// A selected file drops into its parent folder, and drops onto Computer or
					// Libraries are ignored.
					if (SelectedItem.ID == ElementType.File)
						path = System.IO.Path.GetDirectoryName(SelectedItem.Path);
					else if (SelectedItem.Path == "Desktop")
						path = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
					else if (SelectedItem.Path == "Computer" || string.Equals(SelectedItem.Path, System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Roaming", "Microsoft", "Windows", "Libraries"), StringComparison.OrdinalIgnoreCase))
						return;

					// Ctrl gives Copy and Shift gives Move when the source allows them; with
					// neither, the effect is None and is still passed to HandleDataObject.
					if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
						p.Effects = DragDropEffects.Copy;
					else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
						p.Effects = DragDropEffects.Move;
					else
						p.Effects = DragDropEffects.None;

					BaseModel.HandleDataObject(dataObject, path, p.Effects);

					p.Handled = true;
				}
			}
		}));

		public override ICommand IOnKeyDown => _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>(p =>
		{
			base.IOnKeyDown.Execute(p);

			if (!p.Handled)
			{
				// Shortcuts run only if base handling left the event unhandled, an item is
				// selected and it is not being renamed.
				if (!(SelectedItem?.IsRename ?? true))
				{
					if (p.Key == Key.F5)
					{
						SelectedItem.Refresh(CancellationToken.None);
						p.Handled = true;
						return;
					}
					if (Helper.IsControlPressed)
					{
						if (p.Key == Key.C)
						{
							ICopy.Execute(null);
							p.Handled = true;
							return;
						}
						if (p.Key == Key.V)
						{
							// Ctrl+V calls HandleClipboard directly, so it bypasses IPaste's
							// clipboard check.
							BaseModel.HandleClipboard(SelectedItem.Path);
							p.Handled = true;
							return;
						}
						if (p.Key == Key.X)
						{
							ICut.Execute(null);
							p.Handled = true;
							return;
						}
					}
				}
			}
		}));

		public override ICommand IPaste => _iPaste ?? (_iPaste = new UICommand(p =>
		{
			if (SelectedItem != null)
				BaseModel.HandleClipboard(SelectedItem.Path);
		}, _ => Clipboard.ContainsFileDropList()));

		public override ICommand IProperties => _iProperties ?? (_iProperties = new UICommand(p =>
		{
			if (SelectedItem != null)
				Shell.Execute(SelectedItem.Path, NativeMethods.SHEXInfoVerb.PROPERTIES, NativeMethods.AW_State.SHOW);
		}));

		#endregion //Public Overrides Commands
	}
}
