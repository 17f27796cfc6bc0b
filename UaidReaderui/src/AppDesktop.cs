/*
 * Drives the WPF desktop flow for reading a document from a smart card: license checks at startup
 * and every 12 hours, then reader choice, login, card check and scan, and finally a view chosen by
 * document type. Each screen is shown by replacing MainWindow.Content and DataContext through
 * InvokeWait, so these methods work from timer and thread-pool callbacks as well as from the UI
 * thread. SelectedCardReader is the shared state: DoCardReaderSelect sets it, MainWindowShow
 * clears it, and the login, PIN-change and scan steps read it. Card work runs in Task.Run through
 * AppCore, and on failure the flow goes back to the login view.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using UaidReader.Abstraction;
using UaidReader.Common;
using UaidReader.Implementation;
using UaidReader.license;
using UaidReader.ui.Abstraction;
using UaidReader.ui.Extentions;
using UaidReader.ui.Forms;
using UaidReader.ui.Implementation;
using UaidReader.ui.SCard;
using UaidReader.ui.ViewModels;
using UaidReader.ui.Views;

namespace UaidReader.ui
{
	public class AppDesktop : UaidReader.Abstraction.IAppDesktop
	{
		/// <summary>
		/// Fires once, 600 ms after OnStartup, to pick the first screen; holding it in a field
		/// keeps the timer referenced while it is pending.
		/// </summary>
		private Timer TimerStart;
		/// <summary>
		/// Repeats the online license check: first after 1000 ms, then every 12 × 60 × 60 × 1000 =
		/// 43,200,000 ms, that is every 12 hours.
		/// </summary>
		private Timer TimerLicense;

		/// <summary>
		/// Application Current
		/// </summary>
		public static AppDesktop Current { get; private set; }

		/// <summary>
		/// WPF Application
		/// </summary>
		public static System.Windows.Application Application
		{
			get
			{
				return System.Windows.Application.Current;
			}
		}

		/// <summary>
		/// WPF MainWindow
		/// </summary>
		public static System.Windows.Window MainWindow
		{
			get
			{
				return Application?.MainWindow;
			}
		}

		/// <summary>
		/// Control
		/// </summary>
		private IAppCore AppCore { get; set; }

		/// <summary>
		/// Selected Reader Device
		/// </summary>
		public ICardReader SelectedCardReader { get; private set; }

		/// <summary>
		/// CertificateStorage
		/// </summary>
		public ICertificateStorage CrtStorage { get; set; }

		/// <summary>
		/// Queues the callback on the WPF dispatcher and completes once it has run; it needs a live
		/// WPF Application, since Application.Current is dereferenced.
		/// </summary>
		public async static Task AppInvokeAsync(Action callback)
		{
			await Application.Dispatcher.InvokeAsync(callback);
		}

		/// <summary>
		/// Runs the callback synchronously on the dispatcher thread, blocking the caller until it
		/// finishes.
		/// </summary>
		public static void AppInvoke(Action callback)
		{
			Application.Dispatcher.Invoke(callback);
		}

		public async Task InvokeAsync(Action callback)
		{
			await AppInvokeAsync(callback);
		}

		public void Invoke(Action callback)
		{
			AppInvoke(callback);
		}

		static bool IsMainThread()
		{
			return Application.Dispatcher.Thread == Thread.CurrentThread;
		}

		/// <summary>
		/// Runs the callback on the UI thread and blocks until it finishes. On the UI thread it
		/// calls the callback directly, because waiting there on an operation queued to the same
		/// dispatcher would block forever.
		/// </summary>
		public void InvokeWait(Action callback)
		{
			if (!IsMainThread())
			{
				Exception callbackException = null;
				// Exceptions thrown inside the dispatched callback are caught and rethrown here on
				// the calling thread. Rethrowing with "throw callbackException" resets the stack
				// trace to this point.
				AppInvokeAsync(new Action(() =>
				{
					try
					{
						callback();
					}
					catch (Exception e)
					{
						callbackException = e;
					}
				})).Wait();
				if (callbackException != null)
					throw callbackException;
			}
			else
			{
				callback();
			}
		}

		/// <summary>
		/// Raised with the device wrapped as ICardReader when AppCore reports a reader attached or
		/// detached; DoCardReaderAdded and DoCardReaderRemoved forward them.
		/// </summary>
		public event EventHandler<ICardReader> CardReaderAdded;
		public event EventHandler<ICardReader> CardReaderRemoved;

		//точка входу
		public void OnStartup(object app)
		{
			LogHelper.Log("[AppDesktop][OnStartup]Call LicenseManager.Verified");
			// Without a verified license, a ProcessExit handler is registered that starts
			// LicenseApp.exe from the base directory once the process ends, and the throw aborts
			// startup; any error starting that program is swallowed.
			if (!UaidReader.license.LicenseManager.Verified)
			{
				LogHelper.Log("[AppDesktop][OnStartup]No license.");
				AppDomain.CurrentDomain.ProcessExit += (object s, EventArgs e) =>
				{
					try
					{
						System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\LicenseApp.exe");
					}
					catch { }
				};
				throw new Exception("Необхідно активувати додаток!");
			}
			else
			{
				LogHelper.Log("[App][OnStartup]Application licensed.");
				// Warns when the license ends less than 7 days from now, e.g. a DataEnd three days
				// ahead is earlier than now plus 7 days.
				if (UaidReader.license.LicenseManager.DataEnd < DateTime.Now.AddDays(7))
				{
					Message.ShowError("Залишилось менше 7 днів до закінчення строку дії ліцензії!");
				}
			}

			// Runs on a thread-pool thread, so the error box goes through Invoke; it appears only
			// when the license is verified locally but the online check returns false.
			TimerLicense = new Timer(async (o) =>
			{
				if (UaidReader.license.LicenseManager.Verified && !await UaidReader.license.LicenseManager.CheckOnllineLicense())
				{
					Invoke(() =>
					{
						Message.ShowError("Ліцензія недійсна!");
					});
				}
			}, null, 1000, 12 * 60 * 60 * 1000);

			try
			{
				// After 600 ms and only once (period -1), lists the readers: exactly one goes
				// straight to login, while zero or several show the reader list.
				TimerStart = new Timer((o) =>
				{
					var devices = new List<ICardReader>(GetCardReaders());

					if (devices.Count == 1)
						DoCardReaderSelect(devices[0]);
					else
						MainWindowShow();
				}, null, 600, -1);
			}
			catch (Exception e)
			{
				LogHelper.Log("[AppDesktopBase][OnStartup]MainWindowShow Exception: " + e.Message);
				Message.ShowErrorMessage("Помилка", e.Message + ".");
				Application.Shutdown();
			}
		}

		protected void DoCardReaderAdded(object sender, ICardReaderDevice e)
		{
			CardReaderAdded?.Invoke(this, e.ToCardReader());
		}

		protected void DoCardReaderRemoved(object sender, ICardReaderDevice e)
		{
			CardReaderRemoved?.Invoke(this, e.ToCardReader());
		}

		/// <summary>
		/// Command handler for ReadersView and the startup timer. An argument that is not an
		/// ICardReader, including null, leaves SelectedCardReader null and shows an error; if
		/// building the login view fails, the reader list is shown again, which clears the
		/// selection.
		/// </summary>
		protected void DoCardReaderSelect(object device)
		{
			LogHelper.Log("[AppDesktopBase]DoCardReaderSelect..");

			SelectedCardReader = device as ICardReader;
			if (SelectedCardReader == null)
			{
				LogHelper.Log("[AppDesktopBase][DoCardReaderSelect]SelectedCardReader is null");
				Message.ShowError("Виберить зчитувач");
				return;
			}
			try
			{
				LoginWindowShow(SelectedCardReader);
			}
			catch (Exception e)
			{
				LogHelper.Log("[AppDesktopBase][DoCardReaderSelect]LoginWindowShow Exception: " + e.Message);
				Message.ShowError(e.Message);
				MainWindowShow();
			}
		}

		//вибір картки
		protected void DoLoginCard(object data)
		{
			// Command handler for LoginView. The guards run in order: data must be a KeyMaterial,
			// the reader must report a card, and a connection must be obtainable; each failure
			// shows a message and leaves the view unchanged. SelectedCardReader must already be
			// set by DoCardReaderSelect.
			LogHelper.Log("[AppDesktopBase]DoLoginCard..");
			if (!(data is KeyMaterial))
			{
				LogHelper.Log("[AppDesktopBase][DoLoginCard]KeyMaterial is null");
				Message.ShowError("KeyMaterial is null");
				return;
			}

			if (!SelectedCardReader.IsReady)
			{
				LogHelper.Log("[AppDesktop][StepsWindowShow]SelectedCardReader.IsReady == false");
				Message.ShowError("Покладіть картку на зчитувач");
				return;
			}

			if (SelectedCardReader.GetConnection() == null)
			{
				LogHelper.Log("[AppDesktop][StepsWindowShow]SelectedCardReader.GetConnection() == null");
				Message.ShowError("Покладіть картку на зчитувач");
				return;
			}

			// Exceptions that reach this catch, such as the license check in StepsWindowShow, send
			// the user back to a fresh login view.
			try
			{
				//перевірити чи вірні дані
				StepsWindowShow(SelectedCardReader.GetConnection(), data as KeyMaterial);
			}
			catch (Exception e)
			{
				LogHelper.Log("[AppDesktopBase][DoLoginCard]sss Exception: " + e.Message);
				Message.ShowError(e.Message);
				LoginWindowShow(SelectedCardReader);
			}
		}

		/// <summary>
		/// Clears the selection first, so later steps see no reader until one is picked from the
		/// list.
		/// </summary>
		public void MainWindowShow()
		{
			SelectedCardReader = null;
			InvokeWait(() =>
			{
				LogHelper.Log("[AppDesktop][MainWindowShow]Create Views.ReadersView");
				MainWindow.Content = new ReadersView(new UaidReader.Common.Command(DoCardReaderSelect));

				LogHelper.Log("[AppDesktop][MainWindowShow]Create ReadersViewModel");
				MainWindow.DataContext = new ReadersViewModel(this);
			});
		}

		/// <summary>
		/// Shows the PIN-change dialog. Unless cb is given, the restore action brings back the view
		/// and data context that were current before the dialog. It runs on cancel, on an expired
		/// license, and after the background change ends, whether or not it succeeded.
		/// </summary>
		public void ChangePinWindowShow(Action cb = null)
		{
			InvokeWait(() =>
			{
				var restoreAction = cb ?? NewRestoreAction(MainWindow.Content, MainWindow.DataContext);
				var dialog = new ChangePinWindow();
				var dialogResult = dialog.ShowDialog();

				if (dialogResult != true)
				{
					restoreAction();
					return;
				}

				//LicenseManager
				if (!UaidReader.license.LicenseManager.Verified || UaidReader.license.LicenseManager.DataEnd < DateTime.Now)
				{
					restoreAction();
					LogHelper.Log("[AppDesktop]LicenseManager...");
					throw new Exception("Увага! Термін дії ліцензії завершився!");
				}

				// The session is opened with the old PIN as PIN1 before ChangePinPuk is sent; the
				// dialog values are copied to locals before work leaves the UI thread.
				var key = new PaceKeyMaterial(dialog.OldPinText, AccessType.PacePin1);
				var newpin = dialog.NewPinText;
				var newpuk = dialog.NewPukText;

				LogHelper.Log("[AppDesktop][ChangePinWindowShow]Create Views.ReadingStepsView");
				MainWindow.Content = new ReadingStepsView();
				MainWindow.DataContext = new ReaingStepsViewModel(this, AppCore);
				// Runs off the UI thread; restoreAction returns to the UI thread itself through
				// InvokeWait.
				Task.Run(async () =>
				{
					try
					{
						var ok = await AppCore.CheckCardAsync(SelectedCardReader.GetConnection(), key);
						if (!ok)
						{
							throw new Exception("Помилка встановлення сесії");
						}

						ok = await AppCore.ChangePinPuk(newpin, newpuk, AccessType.PacePin1);
						if (!ok)
						{
							throw new Exception("PIN/PUK не змінено");
						}
						Message.ShowMessage("PIN/PUK змінено");
					}
					catch (Exception e)
					{
						LogHelper.Log("[AppDesktop]ChangePinWindowShow Exception: " + e.Message);
						Message.ShowErrorMessage("Помилка", e.Message);
					}
					restoreAction();
				});
			});
		}

		/// <summary>
		/// Captures the given content and data context and returns an action that puts them back on
		/// MainWindow from any thread.
		/// </summary>
		public Action NewRestoreAction(object Content, object DataContext)
		{
			return () =>
			{
				InvokeWait(() =>
				{
					LogHelper.Log("[AppDesktop]NewRestoreAction");
					MainWindow.Content = Content;
					MainWindow.DataContext = DataContext;
				});
			};
		}

		/// <summary>
		/// Builds a new LoginView bound to DoLoginCard, with no data context. A restoreKey, passed
		/// after a failed card check, goes to LoginView.Restore so the user's input is shown again.
		/// </summary>
		public void LoginWindowShow(ICardReader reader, KeyMaterial restoreKey = null)
		{
			InvokeWait(() =>
			{
				//створити новий view
				LogHelper.Log("[AppDesktop][LoginWindowShow]Create Views.LoginView");
				MainWindow.Content = new LoginView(this, new UaidReader.Common.Command(DoLoginCard));
				MainWindow.DataContext = null;
				if (restoreKey != null)
				{
					if (MainWindow.Content is LoginView loginView)
					{
						loginView.Restore(restoreKey);
					}
				}
			});
		}

		/// <summary>
		/// The license check runs before any view change, so an expired or unverified license
		/// throws to the caller and the current view stays. The card check and scan then run on the
		/// thread pool while the steps view is shown.
		/// </summary>
		public void StepsWindowShow(IConnection connection, KeyMaterial key)
		{
			//LicenseManager
			if (!UaidReader.license.LicenseManager.Verified || UaidReader.license.LicenseManager.DataEnd < DateTime.Now)
			{
				LogHelper.Log("[AppDesktop]OnStartup...");
				throw new Exception("Увага! Термін дії ліцензії завершився!");
			}

			InvokeWait(() =>
			{
				LogHelper.Log("[AppDesktop][StepsWindowShow]Create Views.ReadingStepsView");
				MainWindow.Content = new ReadingStepsView();
				//встановити модель
				MainWindow.DataContext = new ReaingStepsViewModel(this, AppCore);
			});

			Task.Run(async () =>
			{
				try
				{
					// A rejected check goes back to login with the same key.
					var ok = await AppCore.CheckCardAsync(connection, key);
					if (!ok)
					{
						LoginWindowShow(SelectedCardReader, key);
						return;
					}

					// A PIN1 login whose password is "0000" goes to the PIN change instead of
					// scanning; its callback opens a blank login view rather than restoring the
					// steps view.
					if (key.Access == AccessType.PacePin1)
					{
						if (key is PaceKeyMaterial pkey)
						{
							if (pkey.Password == "0000")
							{
								ChangePinWindowShow(() =>
								{
									LoginWindowShow(SelectedCardReader);
								});

								return;
							}
						}
					}
					LogHelper.Log("[AppDesktop][StepsWindowShow]ScanAsync..");
					// A null document counts as a read failure and goes through the catch below,
					// back to login with the key.
					var document = await AppCore.ScanAsync();

					if (document == null)
					{
						throw new Exception("Неможливо прочитати документ");
					}

					DocumentWindowShow(document);
				}
				catch (Exception e)
				{
					LogHelper.Log("[AppDesktop][StepsWindowShow]CheckCardAsync Exception: " + e.Message);
					Message.ShowErrorMessage("Помилка", e.Message);
					LoginWindowShow(SelectedCardReader, key);
				}
			});
		}

		/// <summary>
		/// Picks the view from document.Type and binds the document itself as data context; a type
		/// outside the five cases keeps the previous content, but the data context is still
		/// replaced.
		/// </summary>
		public void DocumentWindowShow(IDocument document)
		{
			InvokeWait(() =>
			{
				LogHelper.Log("[AppDesktop][StepsWindowShow]Create Views.ReadingStepsView");
				switch (document.Type)
				{
					case DocumentType.P:
						MainWindow.Content = new PassportView();
						break;
					case DocumentType.ID:
						MainWindow.Content = new IDDocumentView();
						break;
					case DocumentType.TT:
						MainWindow.Content = new TDocumentView();
						break;
					case DocumentType.TP:
						MainWindow.Content = new PDocumentView();
						break;
					case DocumentType.AC:
						MainWindow.Content = new ACDocumentView();
						break;
				}
				//встановити модель
				MainWindow.DataContext = document;
			});
		}

		/// <summary>
		/// Converts AppCore's current devices to ICardReader, so it needs the constructor to have
		/// set AppCore.
		/// </summary>
		public IEnumerable<ICardReader> GetCardReaders()
		{
			return AppCore.CardReaderDevices.ToCardReaders();
		}

		/// <summary>
		/// Sets Current and the static crypto provider, then builds AppCore from a new
		/// CardReaderManager, a parser context and a verification context that shares CrtStorage.
		/// Finally it subscribes to device events so that CardReaderAdded and CardReaderRemoved are
		/// forwarded.
		/// </summary>
		public AppDesktop()
		{
			Current = this;

			Crypto.Provider = new CryptoProvider();
			FileSystem.Provider = null;

			CrtStorage = new CertificateStorage();
			AppCore = new AppCore
			(
				new CardReaderManager(),
				new Asn1.ParcerContext(),
				new VerificationContext(CrtStorage),
				null //Database
			);

			AppCore.DeviceAdded += DoCardReaderAdded;
			AppCore.DeviceRemoved += DoCardReaderRemoved;
		}
	}
}
