/*
 * Each tile stands for one of three things: a Log (installed software with its executables,
 * bulletins, manual and reader value), a Tech (remote support) or an Exe. The constructors fill
 * the tile from that element. A left click either starts the executable, unless the current user
 * already runs it, or asks the local named-pipe service to start remote support. A right click
 * switches the tile between normal and admin width and, when it folds back, writes the reader text
 * into the ini file. The bulletin and backup images pass work to the MainViewModel taken from the
 * host window's DataContext. Width also serves as the view-mode flag.
 */
using Ixroro.SVC.Update.XML;
using Ixroro.SVC.WCF;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using File = System.IO.File;

namespace Ixroro.WPForme
{
	public partial class Tuile : UserControl
	{
		/// <summary>
		/// Controls whether the backup image shows. It defaults to Collapsed and is set to
		/// Collapsed again by every constructor.
		/// </summary>
		public static readonly DependencyProperty BackupVisibilityProperty = DependencyProperty.Register("BackupVisibility", typeof(Visibility), typeof(Tuile), new PropertyMetadata(Visibility.Collapsed));

		//Hauteur minimale d'une tuile (entête + description)
		private const int HEIGHT_MIN = 80;

		//Largeur d'une tuile étendue au maximum (avec valeurs RTF physiques)
		private const int WIDTH_ADMIN = 290;

		//Largeur d'une tuile avec description (default)
		private const int WIDTH_NORMAL = 180;

		//Élément représenté par la tuile (logiciel, télémaintenance ou exécutable)
		private object _element;

		//Ixroro.SVC.Update.XML.Bulls
		private Bulls _bulletins = new Bulls();

		//Identifiant unique du lanceur
		private int _exeId;

		private ObservableCollection<Ixroro.SVC.Update.XML.File> ListBulletins = new ObservableCollection<Ixroro.SVC.Update.XML.File>();

		public Visibility BackupVisibility
		{
			get { return (Visibility)GetValue(BackupVisibilityProperty); }
			set { SetValue(BackupVisibilityProperty, value); }
		}

		/// <summary>
		/// Every other constructor chains here. The tile starts at HEIGHT_MIN by WIDTH_NORMAL with
		/// the bulletin and manual icons hidden, and the other constructors reveal them only when
		/// their element supports them.
		/// </summary>
		public Tuile()
		{
			InitializeComponent();
			info.Visibility = Visibility.Hidden;
			manual.Visibility = Visibility.Hidden;
			Height = HEIGHT_MIN;
			Width = WIDTH_NORMAL;
			BackupVisibility = Visibility.Collapsed;
			Bulls bulls = new Bulls();
			icBulletins.DataContext = bulls;
		}

		/// <summary>
		/// exeId selects which entry of Executables the tile launches. Bulletins and the manual
		/// icon are handled only for the main tile, exeId 0.
		/// </summary>
		public Tuile(Log log, Color color, int exeId = 0) : this()
		{
			DataContext = log.Config.Appli;
			_element = log;
			_exeId = exeId;

			if (log.Bulletins.ListBulletins.Count > 0 && exeId == 0)
			{
				info.Visibility = Visibility.Visible;
				// Bulletin dates are parsed as dd/MM/yyyy with fr-FR, newest first. ParseExact
				// throws on any other format, and that exception leaves the constructor.
				Bulls bulls = new Bulls
				{
					ListBulletins = log.Bulletins.ListBulletins.OrderByDescending(b => DateTime.ParseExact(b.Date, "dd/MM/yyyy",
						new System.Globalization.CultureInfo("fr-FR"))).ToList()
				};
				_bulletins = bulls;
				// Example: if the newest bulletin is dated 01/03/2024, the limit is 08/03/2024, so
				// the NewBulletin state is applied while today is on or before that day.
				DateTime date = DateTime.ParseExact(bulls.ListBulletins[0].Date, "dd/MM/yyyy", new System.Globalization.CultureInfo("fr-FR")).AddDays(7);
				if (date >= DateTime.Today)
				{
					VisualStateManager.GoToState(this, "NewBulletin", true);
				}
			}

			if (File.Exists(Path.GetDirectoryName(@"C:" + log.Config.Appli.Executables[0].Path) + @"\userManual_" + log.Id.ToString() + ".pdf") && exeId == 0)
			{
				manual.Visibility = Visibility.Visible;
			}

			display.Foreground = new SolidColorBrush(color);
			lecteur.Foreground = display.Foreground;
			date.Foreground = display.Foreground;
			if (log.Config.Appli.Executables[exeId].NameOverride != null)
				display.Text = log.Config.Appli.Executables[exeId].NameOverride;
			if (File.Exists(@"C:" + log.Config.Appli.Executables[exeId].Path))
			{
				// The associated icon is turned into a PNG in memory. OnLoad makes BitmapImage
				// read the whole stream at EndInit, so the bitmap does not depend on the stream
				// afterwards.
				System.Drawing.Icon ico = System.Drawing.Icon.ExtractAssociatedIcon(@"C:" + log.Config.Appli.Executables[exeId].Path);
				System.Drawing.Bitmap b = ico.ToBitmap();
				MemoryStream memoryStr = new MemoryStream();
				b.Save(memoryStr, ImageFormat.Png);
				b.Dispose();
				ico.Dispose();
				memoryStr.Position = 0;
				BitmapImage bitmapImg = new BitmapImage();
				bitmapImg.BeginInit();
				bitmapImg.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImg.StreamSource = memoryStr;
				bitmapImg.EndInit();
				icone.Source = bitmapImg;
				FileInfo fileInfo = new FileInfo(@"C:" + log.Config.Appli.Executables[exeId].Path);
				// Shows the executable's last write time as its date.
				date.Content = fileInfo.LastWriteTime.ToString("dd/MM/yyyy");
				lecteur.Text = "";
				// The reader text and the backup image are set only when the executable exists and
				// an ini is configured.
				if (log.Config.Appli.Ini != null)
				{
					lecteur.Text = GetLecteurLog(log.Config.Appli.Ini.Path);
					imgBackup.Visibility = Visibility.Visible;
				}
			}
		}

		public Tuile(Tech tech) : this()
		{
			_element = tech;
			display.Text = tech.Nom;
			icone.Source = new BitmapImage(new Uri("pack://application:,,,/Ixroro.WPForme;component/images/bouee_transparente.png"));
		}

		public Tuile(Exe exe) : this()
		{
			_element = exe;
			display.Text = exe.NameOverride;
		}

		/// <summary>
		/// Highlights a hovered bulletin with semi-transparent white. MouseLeave sets it back to
		/// fully transparent.
		/// </summary>
		private void BorderBull_MouseEnter(object sender, MouseEventArgs e)
		{
			(sender as Border).Background = new SolidColorBrush(Color.FromArgb(120, 255, 255, 255));
		}

		private void BorderBull_MouseLeave(object sender, MouseEventArgs e)
		{
			(sender as Border).Background = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
		}

		/// <summary>
		/// Opens the bulletin file at C: + Path + \ + Name when it exists. The event is marked
		/// handled in either case, so handlers further up the route that do not ask for handled
		/// events skip this click.
		/// </summary>
		private void BorderBull_MouseUp(object sender, MouseButtonEventArgs e)
		{
			if (sender is Border)
			{
				Ixroro.SVC.Update.XML.File file = ((Border)sender).DataContext as Ixroro.SVC.Update.XML.File;
				if (System.IO.File.Exists(@"C:" + file.Path + @"\" + file.Name))
					Process.Start(@"C:" + file.Path + @"\" + file.Name);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Hands the sorted bulletins, the tile background and its icon to the main view model,
		/// which shows the bulletin panel. Any failure, such as the tile having no host window, is
		/// ignored.
		/// </summary>
		private void imgBulletin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				MainViewModel vm = Window.GetWindow(this).DataContext as MainViewModel;
				vm.Bulletins = _bulletins;
				vm.BulletinsCategorie = Background;
				vm.BulletinLogImage = icone.Source;
				vm.BulletinsVisibility = Visibility.Visible;
			}
			catch { }

			e.Handled = true;
		}

		/// <summary>
		/// Extrait le contenu du fichier de lecteurLog pour ce log
		/// </summary>
		/// <param name="iniPath"></param>
		/// <returns></returns>
		private string GetLecteurLog(string iniPath)
		{
			//Lecture de Ixroro.ini
			string lecteur = "NC";
			// Returns the first line of the ini file. It returns "NC" when the file is missing or
			// cannot be read. FileShare.ReadWrite lets the read succeed while another process has
			// the file open for writing.
			if (File.Exists(@"C:\" + iniPath))
			{
				try
				{
					using (Stream fs = File.Open(@"C:\" + iniPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					using (StreamReader reader = new StreamReader(fs))
					{
						lecteur = reader.ReadLine();
					}
				}
				catch
				{
				}
			}
			return lecteur;
		}

		private void imgManual_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (_element is Log)
			{
				Log log = _element as Log;
				if (File.Exists(Path.GetDirectoryName(@"C:" + log.Config.Appli.Executables[0].Path) + @"\userManual_" + log.Id.ToString() + ".pdf"))
				{
					Process pdfManual = new Process();
					ProcessStartInfo pdfManualInfos = new ProcessStartInfo(Path.GetDirectoryName(@"C:" + log.Config.Appli.Executables[0].Path) + @"\userManual_" + log.Id.ToString() + ".pdf");
					pdfManual.StartInfo = pdfManualInfos;
					pdfManual.Start();
				}
			}
			e.Handled = true;
		}

		/// <summary>
		/// Starts a backup of this Log through the service, away from the UI thread.
		/// </summary>
		private void imgBackup_MouseDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;

			MainViewModel vm = Window.GetWindow(this).DataContext as MainViewModel;
			Log lg = _element as Log;
			// The service call runs off the UI thread; a failure is shown back on the UI thread.
			Task backup = new Task(() =>
			{
				// The reader value is read again on the background thread when the task runs, not
				// when the image is clicked.
				vm.Serv.BackupLogiciel(lg.Id, GetLecteurLog(lg.Config.Appli.Ini.Path));
			});
			// The continuation runs only if the task faults. Its scheduler is taken from the UI
			// context here, before Start, so the message box opens on the UI thread and shows the
			// inner exception's message.
			backup.ContinueWith(t => MessageBox.Show("Une erreur s'est produite lors de la sauvegarde : \n" + t.Exception.InnerException.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation),
				CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.FromCurrentSynchronizationContext());
			backup.Start();
		}

		private void userControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
		}

		/// <summary>
		/// Launching works only at normal width. An expanded tile ignores left clicks.
		/// </summary>
		private void userControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			//Si pas en vue "normale"
			if (Width != WIDTH_NORMAL)
				return;

			//Si update en attente, màj manuelle
			switch (PendingUpdateStates.CurrentState.Name)
			{
				// While an update is pending, a click starts the manual update and resets the
				// category update timer. On failure the label goes back to "Mise à jour
				// disponible".
				case "PendingUpdate":
					txtUpdate.Text = "Veuillez patienter...";
					try
					{
						MainViewModel vm = Window.GetWindow(this).DataContext as MainViewModel;
						vm.ResetTmrUpdateCategories();
						vm.Serv.ManualUpdate();
					}
					catch (Exception ex)
					{
						txtUpdate.Text = "Mise à jour disponible";
						MessageBox.Show("Une erreur s'est produite lors de la mise à jour : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
					return;

				case "MaintenanceInProgress":
					return;
			}

			// IsEnabled guards against a second launch while one is running. Every path after this
			// point sets it back to true.
			if (!IsEnabled)
				return;
			IsEnabled = false;

			if (_element is Log)
			{
				Log log = _element as Log;
				if (File.Exists(@"C:" + log.Config.Appli.Executables[_exeId].Path))
				{
					//Si déjà lancé par l'utilisateur, on n'ouvre pas une nouvelle fenêtre
					try
					{
						// Waits 750 ms on the UI thread before checking for running instances.
						Thread.Sleep(750);
						// Processes are matched by executable file name. WMI GetOwner fills
						// retVal[0] with the owner's user name, and only a process owned by
						// OSInfo.UserName prevents a new launch. If the check fails at any point,
						// the code falls through and launches.
						foreach (Process runningProcess in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(@"C:" + log.Config.Appli.Executables[_exeId].Path)))
						{
							using (ManagementObjectSearcher srch =
								new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessID='" + runningProcess.Id +"'"))
							{
								foreach (System.Management.ManagementObject mgmtObj in srch.Get())
								{
									var retVal = new string[2];
									mgmtObj.InvokeMethod("GetOwner", retVal);
									if (retVal[0] == OSInfo.UserName)
									{
										IsEnabled = true;
										return;
									}
								}
							}
						}
					}
					catch { }

					Process process = new Process();
					ProcessStartInfo processInfo = new ProcessStartInfo(@"C:" + log.Config.Appli.Executables[_exeId].Path);
					// Command-line arguments are added only when CmdLine is not null or empty.
					if (!string.IsNullOrEmpty(log.Config.Appli.Executables[_exeId].CmdLine))
						processInfo.Arguments = log.Config.Appli.Executables[_exeId].CmdLine;
					process.StartInfo = processInfo;
					try
					{
						process.Start();
					}
					catch (Exception ex)
					{
						MessageBox.Show("Une erreur s'est produite lors du lancement du logiciel : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					}
				}
			}
			if (_element is Tech)
			{
				Tech tech = _element as Tech;
				ChannelFactory<IIxroroWCF> pipeFactory = null;
				try
				{
					// Remote support is started through the local named-pipe service. The channel
					// is closed right after the single call, and aborted when it fails.
					pipeFactory = new ChannelFactory<IIxroroWCF>(
					   new NetNamedPipeBinding { MaxBufferSize = Int32.MaxValue, MaxReceivedMessageSize = Int32.MaxValue },
					   new EndpointAddress("net.pipe://localhost/Ixroro/Apps"));
					IIxroroWCF pipeProxy = pipeFactory.CreateChannel();

					pipeProxy.LanceTelemaintenance(tech.Port);
					pipeFactory.Close();
				}
				catch (Exception ex)
				{
					if (pipeFactory != null)
						pipeFactory.Abort();
					MessageBox.Show("Une erreur s'est produite lors du lancement de la télémaintenance : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			}
			IsEnabled = true;
			e.Handled = true;
		}

		private void userControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			//Déploiement menu tâche planifiée
			if (!(_element is Log))
				return;
			// Logs with Id 27 or 29 never open the admin view.
			if (((Log)_element).Id == 29 || ((Log)_element).Id == 27)
				return;

			//Si mode màj en attente ou màj en cours d'application, annulation du déploiement
			switch (PendingUpdateStates.CurrentState.Name)
			{
				case "PendingUpdate":
				case "MaintenanceInProgress":
					return;
			}
			try
			{
				MainViewModel vm = Window.GetWindow(this).DataContext as MainViewModel;
				// Expanding stops the category update timer. Folding back restarts it and then
				// saves the reader.
				if (Width == WIDTH_NORMAL)
				{
					Width = WIDTH_ADMIN;
					vm.TmrUpdateCategories.Stop();
				}
				else
				{
					Width = WIDTH_NORMAL;
					vm.TmrUpdateCategories.Start();
					//Si nouvelle valeur de lecteurLog, modification fichier
					if (lecteur.Text != "_:")
					{
						// If this Log has no Ini, the exception here is caught by the outer
						// handler, which shows the save error.
						string iniPath = @"C:\" + ((Log)_element).Config.Appli.Ini.Path;
						if (File.Exists(iniPath))
						{
							using (Stream fs = System.IO.File.Open(iniPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
							using (StreamWriter writer = new StreamWriter(fs))
							{
								writer.WriteLine(lecteur.Text);
							}
						}
						else
						{
							// A missing ini file is created with the reader text as its only line.
							try
							{
								using (Stream fs = System.IO.File.Create(iniPath))
								using (StreamWriter writer = new StreamWriter(fs))
								{
									writer.WriteLine(lecteur.Text);
								}
							}
							catch (Exception ex)
							{
								MessageBox.Show("Une erreur s'est produite lors de l'enregistrement du lecteur : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show("Une erreur s'est produite lors de l'enregistrement du lecteur : \n" + ex.Message, "Plateforme IxroRo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
			e.Handled = true;
		}
	}
}
