/*
 * The file list of the local explorer. Refresh lists the drives at "Computer" and otherwise the
 * folders and files of a directory, on a worker thread; a newer refresh cancels a running one.
 * The commands open, copy, cut, paste, delete, create, drop and show properties for the selected
 * items, with the shell doing the file work.
 */
using SharedUI.Explorer.Base;
using SharedUI.Internal;
using SharedUI.SoldeVik;
using SharedUI.Tools;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace SharedUI.Explorer.Local.Models
{
	/// <summary>
	/// Refresh workers and the commands share Elements through ElementsSyncObject, and _cts always
	/// holds the source of the newest refresh, so starting a refresh or calling Dispose cancels the
	/// one still running.
	/// </summary>
	public sealed class ListView : ListViewBase<ListView, ListViewItem>, IDisposable
	{
		bool _disposed;
		CancellationTokenSource? _cts;

		ICommand? _iCopy;
		ICommand? _iCreate;
		ICommand? _iCut;
		ICommand? _iDelete;
		ICommand? _iOnDrop;
		ICommand? _iOnKeyDown;
		ICommand? _iOpen;
		ICommand? _iPaste;
		ICommand? _iProperties;

		/// <summary>
		/// Refresh workers take this lock for their whole run, so two refreshes never clear and
		/// fill Elements at the same time; a newer worker waits until the cancelled older one
		/// leaves its loops.
		/// </summary>
		readonly object syncReader = new object();

		public ListView(ExplorerModel basemodel)
		{
			BaseModel = basemodel;
			// The explorer starts at its current path ("Computer"), which NavigateTo would skip.
			Refresh(BaseModel.CurrentPath);
		}

		internal ExplorerModel BaseModel { get; private set; }

		public void Dispose()
		{
			if (!_disposed)
			{
				_disposed = true;
				// Cancelling makes the running worker stop adding items and skip its counts, sort
				// and callback.
				_cts?.Cancel();
			}
			GC.SuppressFinalize(this);
		}

		public override void Refresh() => Refresh(BaseModel.CurrentPath);

		public override void Refresh(string path, Action<CancellationToken>? callback)
		{
			if (string.IsNullOrEmpty(path)) throw ExFactory.ArgumentNullOrEmpty(nameof(path), typeof(string));

			var cts = new CancellationTokenSource();
			// Exchange hands back the previous refresh's source, which is cancelled, while the
			// closure keeps the new cts, so each worker checks only its own token.
			Interlocked.Exchange(ref _cts, cts)?.Cancel();

			Task.Factory.StartNew(() =>
			{
				lock (syncReader)
				{
					// A refresh cancelled while waiting for the lock exits before touching the
					// list.
					if (cts.IsCancellationRequested) return;

					// Send blocks until the UI thread has set IsBusy and stopped selection, so the
					// list is cleared only after that.
					SynchronizationContext.Send(x => { IsBusy = true; StopSelection(); }, null);
					lock (ElementsSyncObject)
						Elements.Clear();

					int files = 0, folders = 0;
					try
					{
						// "Computer" is the path that lists drives instead of a directory's
						// contents.
						if (path == "Computer")
						{
							foreach (var driveInfo in DriveInfo.GetDrives())
							{
								if (cts.IsCancellationRequested) break;
								Add(new ListViewItem(driveInfo, this));
							}
						}
						else
						{
							var directoryInfo = new DirectoryInfo(path);
							// Folders are added before files, and each loop breaks on
							// cancellation, so the counts cover only what was added.
							foreach (var dInfo in directoryInfo.GetDirectories())
							{
								if (cts.IsCancellationRequested) break;
								Add(new ListViewItem(dInfo, this));
								folders++;
							}
							foreach (var fInfo in directoryInfo.GetFiles())
							{
								if (cts.IsCancellationRequested) break;
								Add(new ListViewItem(fInfo, this));
								files++;
							}
						}
					}
					catch (UnauthorizedAccessException ex)
					{
						MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
					}
					catch (IOException ex)
					{
						MessageBox.Show(ex.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
					}

					// Only an uncancelled refresh publishes counts, sorts, runs the callback,
					// updates the location and clears IsBusy; a cancelled one leaves these to the
					// newer refresh.
					if (!cts.IsCancellationRequested)
					{
						FilesCount = files;
						FoldersCount = folders;
						// Sorted on the UI thread, as the file watcher's sorts are, so neither holds the sort lock while waiting on the other.
						SynchronizationContext.Send(x => Sort(cts.Token), null);
						// The callback runs on the worker thread after sorting and gets the token
						// so it can check for cancellation itself.
						callback?.Invoke(cts.Token);
						SynchronizationContext.Send(x =>
						{
							BaseModel.InfoBar?.UpdateLocation(path);
							IsBusy = false;
						}, null);
					}
				}
			}, CancellationToken.None, TaskCreationOptions.DenyChildAttach, TaskScheduler.Default);
		}

		void Add(ListViewItem item)
		{
			lock (ElementsSyncObject)
				Elements.Add(item);
		}

		/// <summary>
		/// Puts the selected paths on the clipboard, tagged "local" with the effect a paste uses.
		/// </summary>
		void SetClipboard(DragDropEffects effect)
		{
			if (SelectedItems.Count > 0)
			{
				var dataObject = new DataObject();

				// SetData with only an object stores the DragDropEffects value under its type as
				// the format, which a later paste reads back.
				dataObject.SetData(effect);
				dataObject.SetData(DataFormats.Text, "local");
				dataObject.SetData(DataFormats.FileDrop, SelectedItems.Select(e => e.Path).ToArray());

				Clipboard.Clear();
				Clipboard.SetDataObject(dataObject);
			}
		}

		#region Public Overrides Commands

		public override ICommand ICopy => _iCopy ?? (_iCopy = new UICommand(p => SetClipboard(DragDropEffects.Copy)));

		public override ICommand ICreate => _iCreate ?? (_iCreate = new UICommand<CreationMode>(p =>
		{
			var dir = BaseModel.CurrentPath;
			if (!Directory.Exists(dir)) return;

			var b = false;
			var newPath = string.Empty;
			// The file system monitor stays stopped while the entry is created and added here, and
			// is started again before the command returns, also on the unknown-mode path.
			BaseModel.StopFileSystemMonitor();

			try
			{
				switch (p)
				{
					case CreationMode.Directory:
						newPath = Directory.CreateDirectory(Helper.CheckFreeLocalPath(System.IO.Path.Combine(dir, Helper.GetString("explorer_pre_def_new_folder")))).FullName;
						b = Directory.Exists(newPath);
						break;
					case CreationMode.TXT:
						using (File.Create(newPath = Helper.CheckFreeLocalPath(System.IO.Path.Combine(dir, Helper.GetString("explorer_pre_def_new_txt"))))) { }
						b = File.Exists(newPath);
						break;
					default:
						BaseModel.StartFileSystemMonitor(dir);
						return;
				}
			}
			catch (ArgumentException) { }
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }

			// b is true only when the new folder or file exists after creation; it is then listed,
			// counted, sorted, selected and put into rename mode.
			if (b)
			{
				var item = p == CreationMode.Directory
					? new ListViewItem(new DirectoryInfo(newPath), this)
					: new ListViewItem(new FileInfo(newPath), this);
				Add(item);
				if (p == CreationMode.Directory) FoldersCount++;
				else FilesCount++;
				Sort();
				StopSelection(item);
				item.IsRename = true;
			}
			else
			{
				MessageBox.Show(Helper.GetString("error_create_fail"), Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
			}

			BaseModel.StartFileSystemMonitor(dir);
		}));

		public override ICommand ICut => _iCut ?? (_iCut = new UICommand(p => SetClipboard(DragDropEffects.Move)));

		public override ICommand IDelete => _iDelete ?? (_iDelete = new UICommand<string>(p =>
		{
			// Drives are never handed to the shell for deleting.
			var paths = SelectedItems.Where(e => e.ID is not (ElementType.Drive or ElementType.Root)).Select(e => e.Path).ToArray();
			if (paths.Length > 0)
			{
				var temp_shift_key = false;
				// With no parameter the current Shift state decides; otherwise the string must
				// parse as a bool, so "true" gives true and "yes" gives false.
				if (p == null)
					temp_shift_key = Helper.IsShiftPressed;
				else if (!bool.TryParse(p, out temp_shift_key))
					temp_shift_key = false;

				Shell.Delete(paths, temp_shift_key);
			}
		}));

		public override ICommand IOnDrop => _iOnDrop ?? (_iOnDrop = new UICommand<DragEventArgs>(p =>
		{
			if (p?.Data is DataObject dataObject && dataObject.ContainsFileDropList())
			{
				// The item under the pointer is selected while dragging; a folder or drive takes the
				// drop, anything else drops into the listed directory.
				var path = BaseModel.CurrentPath;
				if (SelectedItem?.ID is ElementType.Directory or ElementType.Drive)
					path = SelectedItem.Path;
				else if (SelectedItem?.ID == ElementType.SymlinkDirectory)
					path = SelectedItem.SymPath;

				// Ctrl picks Copy and Shift picks Move, each only if the source allows it; with
				// neither, None is passed on. For example, Ctrl held with Copy and Move allowed
				// gives Copy.
				if ((p.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy && (p.KeyStates & DragDropKeyStates.ControlKey) == DragDropKeyStates.ControlKey)
					p.Effects = DragDropEffects.Copy;
				else if ((p.AllowedEffects & DragDropEffects.Move) == DragDropEffects.Move && (p.KeyStates & DragDropKeyStates.ShiftKey) == DragDropKeyStates.ShiftKey)
					p.Effects = DragDropEffects.Move;
				else
					p.Effects = DragDropEffects.None;

				BaseModel.HandleDataObject(dataObject, path, p.Effects);

				p.Handled = true;
			}
		}));

		public override ICommand IOnKeyDown => _iOnKeyDown ?? (_iOnKeyDown = new UICommand<KeyEventArgs>(p =>
		{
			// The base handler runs first; a key it handled, or any key while the selected item is
			// being renamed, goes no further.
			base.IOnKeyDown.Execute(p);

			if (p.Handled || (SelectedItem?.IsRename ?? false)) return;

			if (p.Key == Key.F5)
			{
				Refresh();
				p.Handled = true;
			}
			else if (p.Key == Key.Enter && SelectedItem is not null)
			{
				// Enter opens through IOpen with "open", so a file uses the OPEN verb and a folder
				// is navigated into.
				IOpen.Execute("open");
				p.Handled = true;
			}
			else if (p.Key == Key.Back)
			{
				BaseModel.NavigateToParent();
				p.Handled = true;
			}
			else if (Helper.IsControlPressed)
			{
				if (p.Key == Key.C)
					ICopy.Execute(null);
				else if (p.Key == Key.V)
					BaseModel.HandleClipboard(BaseModel.CurrentPath);
				else if (p.Key == Key.X)
					ICut.Execute(null);
				else
					return;
				p.Handled = true;
			}
		}));

		public override ICommand IOpen => _iOpen ?? (_iOpen = new UICommand<string>(p =>
		{
			var item = SelectedItem;
			if (item is null) return;

			switch (item.ID)
			{
				case ElementType.Directory:
				case ElementType.Drive:
				case ElementType.Root:
					BaseModel.NavigateTo(item.Path);
					break;
				case ElementType.SymlinkDirectory:
					BaseModel.NavigateTo(item.SymPath);
					break;
				case ElementType.File:
				case ElementType.SymlinkFile:
					// Only the parameter "openas" selects the OPENAS verb; anything else,
					// including null, uses OPEN.
					Shell.Execute(item.Path, p == "openas" ? NativeMethods.SHEXInfoVerb.OPENAS : NativeMethods.SHEXInfoVerb.OPEN, NativeMethods.AW_State.SHOW);
					break;
			}
		}));

		public override ICommand IPaste => _iPaste ?? (_iPaste = new UICommand(p =>
		{
			// A string parameter names the paste target, otherwise the current path is used; the
			// command can run only while the clipboard holds a file drop list.
			BaseModel.HandleClipboard(p as string ?? BaseModel.CurrentPath);
		}, _ => Clipboard.ContainsFileDropList()));

		public override ICommand IProperties => _iProperties ?? (_iProperties = new UICommand(p =>
		{
			// The item passed as parameter wins over the selected one; with neither, nothing is
			// shown.
			var item = p as ListViewItem ?? SelectedItem;
			if (item is not null)
				Shell.Execute(item.Path, NativeMethods.SHEXInfoVerb.PROPERTIES, NativeMethods.AW_State.SHOW);
		}));

		#endregion //Public Overrides Commands
	}
}
