using ADBOverlay.Internal;
using AndroidCtrl.ProcessModels;
using FtpCtrl;
using FtpCtrl.IO;
using FtpCtrl.Tools;
using SharedUI.Base;
using SharedUI.SoldeVik;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace ADBOverlay.View.Update
{
    /// <summary>
    /// Classe de gestion des mises à jour de ADB-Overlay
    /// </summary>
    public sealed class UpdateModel : INotify, IDisposable
    {
        #region Variables

        /// <summary>
        /// Identifiant du serveur FTP attribué automatiquement (modifiable)
        /// </summary>
        private readonly string _id = "ADB-Overlay-Update";

        /// <summary>
        /// host du serveur de mise à jour
        /// </summary>
        private readonly string HOST = Settings.Instance.Get("main", "update-host") ?? "updates.example";

        /// <summary>
        /// Canal de mise à jour
        /// </summary>
        private string _channel = "stable";

        /// <summary>
        /// Est-ce qu'une mise à jour est possible
        /// </summary>
        private bool _canUpdate = false;

        /// <summary>
        /// Est-ce que l'objet est supprimé
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Est-ce qu'un téléchargement est en cours
        /// </summary>
        private bool _isDownloading = false;

        /// <summary>
        /// Nom du nouveau fichier binaire
        /// </summary>
        private string _filename;

        /// <summary>
        /// Somme de contrôle SHA-1 du fichier
        /// </summary>
        private string _sha1;

        /// <summary>
        /// Objet de gestion des transferts de fichier
        /// </summary>
        private IFtpClient _client;

        /// <summary>
        /// Nouvelle version de ADB-Overlay disponible
        /// </summary>
        private Version _version;

        /// <summary>
        /// Fenêtre de gestion des mises à jour
        /// </summary>
        private UpdateWindow _window;

        /// <summary>
        /// Objet d'annulation de téléchargement
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Téléchargement de type <c>ITransferMessage</c> en cours
        /// </summary>
        private ITransferMessage _download;

        /// <summary>
        /// Action lancée lors de l'annulation du téléchargement de la mise à jour
        /// </summary>
        private ICommand _iCancel;

        /// <summary>
        /// Action lancée lors de la vérification de mise à jour
        /// </summary>
        private ICommand _iCheck;

        /// <summary>
        /// Action lancée lors de la demande de téléchargement d'une mise à jour
        /// </summary>
        private ICommand _iDownload;

        /// <summary>
        /// Action lancée lors de l'ouverture du chemin de téléchargement du fichier mis à jour
        /// </summary>
        private ICommand _iOpenLink;

        #endregion

        #region Properties

        /// <summary>
        /// Version actuelle de l'application
        /// </summary>
        public Version CurrentVersion
        {
            get;
        } = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// Canal de mise à jour
        /// </summary>
        public string Channel
        {
            get
            {
                return _channel;
            }
            private set
            {
                if (_channel != value)
                {
                    _channel = value;
                    OnPropertyChanged(nameof(Channel));
                }
            }
        }

        /// <summary>
        /// Nom du fichier binaire à télécharger
        /// </summary>
        public string Filename
        {
            get
            {
                return _filename;
            }
            private set
            {
                if (_filename != value)
                {
                    _filename = value;
                    OnPropertyChanged(nameof(Filename));
                }
            }
        }

        /// <summary>
        /// Est-ce qu'un téléchargement est en cours
        /// </summary>
        public bool IsDownloading
        {
            get
            {
                return _isDownloading;
            }
            private set
            {
                if (_isDownloading != value)
                {
                    _isDownloading = value;
                    OnPropertyChanged(nameof(IsDownloading));
                }
            }
        }

        /// <summary>
        /// Somme de contrôle SHA-1 du fichier binaire
        /// </summary>
        public string Sha1
        {
            get
            {
                return _sha1;
            }
            private set
            {
                if (_sha1 != value)
                {
                    _sha1 = value;
                    OnPropertyChanged(nameof(Sha1));
                }
            }
        }

        /// <summary>
        /// Progression du téléchargement de la mise à jour
        /// </summary>
        public double Progress => _download?.Progress ?? 0;

        /// <summary>
        /// Nouvelle version mise à disposition
        /// </summary>
        public Version UpdateVersion
        {
            get
            {
                return _version;
            }
            private set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(nameof(UpdateVersion));
                }
            }
        }

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Instancie l'objet de mise à jour
        /// </summary>
        public UpdateModel()
        {
            // On instancie le client FTP automatiquement
            _id = (_client = FtpManager.Register(_id)).ID;
            _client.Host = HOST;
            _client.SetCredentials("FTP_USERNAME", "FTP_PASSWORD");
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                try
                {
                    if (!_cts?.IsCancellationRequested ?? true)
                    {
                        _cts?.Cancel();
                    }
                }
                catch (ObjectDisposedException) { }
                _window?.Close();
                if (_client != null)
                {
                    FtpManager.Remove(_id);
                    _client = null;
                }
            }
        }

        #endregion

        #region Events management

        /// <summary>
        /// Action lancée lors de l'annulation du téléchargement de la mise à jour
        /// </summary>
        public ICommand ICancel => _iCancel ?? (_iCancel = new UICommand(p =>
        {
            if (!_cts?.IsCancellationRequested ?? true)
            {
                _cts?.Cancel();
            }
        },
            p => IsDownloading));

        /// <summary>
        /// Action lancée lors de la vérification de mise à jour
        /// </summary>
        public ICommand ICheck => _iCheck ?? (_iCheck = new UICommandSemiAsync<bool>(async p =>
            {
                if (!IsDownloading)
                {
                    // Gestion de la fenêtre
                    if (_window != null)
                    {
                        if (_window.WindowState == WindowState.Minimized)
                        {
                            _window.WindowState = WindowState.Normal;
                        }
                        _window.Activate();
                    }
                    else
                    {
                        if (p)
                        {
                            // Vérifie que la vérification de mise à jour n'a pas déjà été faite à cette date
                            DateTime now = DateTime.Now;
                            string t = Settings.Instance.Get("main", "last-update-check");
                            if (!string.IsNullOrEmpty(t) && DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                                && date.Year == now.Year && date.Month == now.Month && date.Day == now.Day)
                            {
                                return;
                            }
                        }

                        _download = null;
                        _canUpdate = false;
                        OnPropertyChanged(nameof(Progress));
                        if (!string.IsNullOrEmpty(Channel))
                        {
                            #region Check update

                            if (!_client.IsConnected)
                            {
                                _client.Connect();
                            }

                            // On vérifie si le fichier version est présent
                            FFileInfo fi = _client.IO.FileInfo($"/{Channel}/.version");
                            if (!fi.Exists)
                            {
                                _client?.Disconnect();
                                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("update_no_version"), Channel),
                                    Helper.GetString("update"), MessageBoxButton.OK, MessageBoxImage.Error);
                                return;
                            }
                            try
                            {
                                using (StreamReader sr = fi.OpenText())
                                {
                                    UpdateVersion = new Version(await sr.ReadLineAsync().ConfigureAwait(false));

                                    // On lit le nom du fichier
                                    Filename = await sr.ReadLineAsync().ConfigureAwait(false);

                                    // On lit la somme de contrôle SHA-1
                                    Sha1 = await sr.ReadLineAsync().ConfigureAwait(false);
                                }

                                // On vérifie que tout est rempli
                                if (UpdateVersion != null && !string.IsNullOrEmpty(Filename) && !string.IsNullOrEmpty(Sha1))
                                {
                                    // On vérifie si une mise à jour est disponible
                                    Settings.Instance.Set("main", "last-update-check", DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
                                    if (UpdateVersion > CurrentVersion)
                                    {
                                        _canUpdate = true;
                                        Application.Current?.Dispatcher.Invoke(() =>
                                        {
                                            _window = new UpdateWindow(this);
                                            _window.Closing += (s, e) => _window = null;
                                            _window.Show();
                                        });
                                    }
                                    else if (!p)
                                    {
                                        MessageBox.Show(Helper.GetString("update_no_update"), Helper.GetString("update"), MessageBoxButton.OK, MessageBoxImage.Information);
                                    }
                                    return;
                                }
                            }
                            catch (ArgumentException) { }
                            catch (FormatException) { }
                            catch (IOException) { }
                            catch (UnauthorizedAccessException) { }
                            finally
                            {
                                _client?.Disconnect();
                            }

                            #endregion
                        }
                        MessageBox.Show(Helper.GetString("update_error"), Helper.GetString("update"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            },
            p => !IsDownloading));

        /// <summary>
        /// Action lancée lors de la demande de téléchargement d'une mise à jour
        /// </summary>
        public ICommand IDownload => _iDownload ?? (_iDownload = new UICommandSemiAsync(async p =>
        {
            if (_canUpdate && !IsDownloading)
            {
                Exception delete = null;
                FileInfo dfi = new FileInfo(Path.Combine(Helper.BasePath, Filename));
                if (!IsInsideBase(Helper.BasePath, dfi.FullName))
                {
                    MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("update_fail"), Filename),
                        Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (dfi.Exists)
                {
                    try
                    {
                        dfi.Delete();
                    }
                    catch (DirectoryNotFoundException de)
                    {
                        delete = de;
                    }
                    catch (UnauthorizedAccessException eu)
                    {
                        delete = eu;
                    }
                    catch (IOException ie)
                    {
                        delete = ie;
                    }
                }
                if (delete != null)
                {
                    MessageBox.Show(delete.Message, Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                if (!string.IsNullOrEmpty(Channel))
                {
                    #region Download file

                    IsDownloading = true;
                    try
                    {
                        if (!_client.IsConnected)
                        {
                            _client.Connect();
                        }

                        // On télécharge le fichier
                        using (_cts = new CancellationTokenSource())
                        {
                            bool ok = false;
                            if (await _client.IO.FileInfo($"/{Channel}/{Filename}").PullToAsync(dfi, TransferEventHandler, _cts.Token).ConfigureAwait(false)
                                && string.Compare(Sha1, Hash.FromFile(dfi.FullName, HashMode.Sha1), StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                ok = true;
                                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("update_success"), Filename, dfi.FullName),
                                    Helper.GetString("update"), MessageBoxButton.OK, MessageBoxImage.Information);

                                // Ouvre le dossier racine et ferme la fenêtre
                                try
                                {
                                    Process.Start(new ProcessStartInfo(Helper.BasePath) { UseShellExecute = true });
                                }
                                catch (System.ComponentModel.Win32Exception) { }
                                catch (FileNotFoundException) { }
                                _window?.Dispatcher.Invoke(new Action(() => _window?.Close()));
                            }
                            else if (!_cts.IsCancellationRequested)
                            {
                                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("update_fail"), Filename),
                                    Helper.GetString("error"), MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else
                            {
                                MessageBox.Show(string.Format(CultureInfo.InvariantCulture, Helper.GetString("update_cancel"), UpdateVersion),
                                    Helper.GetString("update"), MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            dfi.Refresh();
                            if (!ok && dfi.Exists)
                            {
                                dfi.Delete();
                            }
                        }
                    }
                    finally
                    {
                        _cts = null;
                        _client?.Disconnect();
                        IsDownloading = false;
                    }

                    #endregion
                }
            }
        },
        p => _canUpdate && !IsDownloading));

        /// <summary>
        /// Indique si le chemin complet se trouve dans le dossier de base
        /// </summary>
        /// <param name="basePath">Dossier de base</param>
        /// <param name="fullPath">Chemin complet à contrôler</param>
        /// <returns>Vrai si le chemin est contenu dans le dossier de base</returns>
        private static bool IsInsideBase(string basePath, string fullPath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            if (!root.EndsWith(Path.DirectorySeparatorChar))
            {
                root += Path.DirectorySeparatorChar;
            }
            return fullPath.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gestion du TaskbarProgress lors d'un transfert de fichier
        /// </summary>
        /// <param name="sender">Objet émetteur de l'évènement</param>
        /// <param name="e">Paramètres de l'évènement</param>
        private void TransferEventHandler(object sender, FileTransferEventArgs e)
        {
            switch (e.Message.State)
            {
                case TransferState.Completed:
                    TaskbarInfo.Dispatcher.Invoke(new Action(() =>
                        TaskbarInfo.ProgressState = TaskbarItemProgressState.None));
                    _download.PropertyChanged -= TaskbarProgress;
                    break;
                case TransferState.Started:
                    _download = e.Message;
                    TaskbarInfo.Dispatcher.Invoke(new Action(() =>
                        TaskbarInfo.ProgressState = TaskbarItemProgressState.Normal));
                    _download.PropertyChanged += TaskbarProgress;
                    break;
                default:
                    TaskbarInfo.Dispatcher.Invoke(new Action(() =>
                    {
                        TaskbarInfo.ProgressValue = 1;
                        TaskbarInfo.ProgressState = TaskbarItemProgressState.Error;
                    }));
                    _download.PropertyChanged -= TaskbarProgress;
                    break;
            }
        }
        /// <summary>
        /// Action pour gérer le changement de valeur du TaskbarInfo lors d'un changement de valeur de la propriété <c>Progress</c>
        /// </summary>
        /// <param name="sender">Source de l'évènement</param>
        /// <param name="e">Instance contenant les données</param>
        private void TaskbarProgress(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Progress))
            {
                OnPropertyChanged(nameof(Progress));
                // Gestion du taskbar
                TaskbarInfo.Dispatcher.Invoke(new Action(() => TaskbarInfo.ProgressValue = Progress / 100d));
            }
        }

        /// <summary>
        /// Action lancée lors de l'ouverture du chemin de téléchargement du fichier mis à jour
        /// </summary>
        public ICommand IOpenLink => _iOpenLink ?? (_iOpenLink = new UICommand(p => General.OpenInBrowser("http://forum.xda-developers.com/showpost.php?p=79330085&postcount=3")));

        #endregion

        #region TaskbarInfo

        /// <summary>
        /// Interface de communication à la barre de status globale
        /// </summary>
        public TaskbarItemInfo TaskbarInfo { get; } = new TaskbarItemInfo() { ProgressState = TaskbarItemProgressState.None, ProgressValue = 0 };

        #endregion
    }
}
