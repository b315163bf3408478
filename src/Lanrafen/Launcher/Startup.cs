/*
 * Hosts the launcher's ASP.NET Core side inside an Electron.NET shell and drives its startup
 * sequence. The constructor resolves the environment name from command-line switches or
 * environment variables, builds configuration for it and stores both in the shared SettingData
 * singleton. ConfigureServices registers helpers, localization and the protocol HTTP client.
 * Configure builds the middleware pipeline, starts the bridge service, then runs a background task
 * that registers IPC, second-instance and tray handlers and opens the first window or tray. Window
 * choice funnels through WindowStartup, which depends on _bridgeServiceReady, set only after the
 * bridge reports completion and user settings have loaded.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using ElectronNET.API.Entities;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc.DataAnnotations;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using NLog;

using Lanrafen.Commons;
using Lanrafen.Commons.Client;
using Lanrafen.Commons.Defines;
using Lanrafen.Commons.Singleton;
using Lanrafen.Launcher.Libraries;
using Lanrafen.Launcher.Libraries.Helper;
using Lanrafen.Commons.NamedPipe.Models;


namespace Lanrafen.Launcher
{
	/// <summary>
	/// Startupクラス
	/// </summary>
	public class Startup
	{
		/// <summary>
		/// 環境のデフォルト値
		/// </summary>
		private const string defaultEnvName = "production";

		/// <summary>
		/// ロガーインターフェース
		/// </summary>
		private ILogger<Startup> _logger;

		/// <summary>
		/// ブリッジサービスコミュニケーターインターフェース
		/// </summary>
		private IBridgeServiceCommunicator _bridgeService;

		/// <summary>
		/// ウィンドウコントロールヘルパーインターフェース
		/// </summary>
		private IWindowControlHelper _windowControlHelper;

		/// <summary>
		/// ユーザー設定データヘルパーインターフェース
		/// </summary>
		private IUserSettingDataHelper _userSettingDataHelper;

		/// <summary>
		/// プロトコルリクエスターインターフェース
		/// </summary>
		private IProtocolRequester _protocolRequester;

		/// <summary>
		/// アプリケーションヘルパーインターフェース
		/// </summary>
		private IAppHelper _appHelper;

		/// <summary>
		/// ブリッジサービスの準備状態
		/// </summary>
		private bool _bridgeServiceReady = false;

		/// <summary>
		/// Electron NET API が初期化済みかどうかを示すフラグ
		/// </summary>
		private bool _lancherInit = false;

		/// <summary>
		/// ホスティング環境インターフェース
		/// </summary>
		private IWebHostEnvironment _env;
		/// <summary>
		/// Set while ActiveApp is awaiting WindowStartup, so repeated tray clicks or a
		/// second-instance start do not open windows concurrently.
		/// </summary>
		private bool _isStartActiveApp = false;
		/// <summary>
		/// Starts true and is cleared by the no-update switch in ConfigureServices; the
		/// IProtocolRequester factory reads it when that service is first resolved.
		/// </summary>
		private bool _playableVersionCheck = true;

		/// <summary>
		/// Startupクラスのコンストラクタ
		/// </summary>
		/// <param name="logger">ロガー</param>
		/// <param name="env">ホスティング環境</param>
		public Startup(ILogger<Startup> logger, IWebHostEnvironment env)
		{
			// The logger is assigned first because GettEnvName logs through it.
			_logger = logger;

			//	本来は、ASP.NET Core の起動コード中に環境変数が入ってくる.
			//	しかし、electron.js を介さない起動の場合、環境変数が入ってこないので、
			//	コードでも指定できるようにしている.
			env.EnvironmentName = this.GettEnvName();

			// The in-memory values come from AppSettings.Get for the environment name, so the name
			// must be set before this builder is made; environment variables are added last and
			// override those values.
			var builder = new ConfigurationBuilder()
				.SetBasePath(env.ContentRootPath)
				.AddInMemoryCollection(AppSettings.Get(env.EnvironmentName))
				.AddEnvironmentVariables();

			_logger.LogInformation("[EnvironmentName]" + env.EnvironmentName);
			this.Configuration = builder.Build();

			// Other code reads configuration and environment from this singleton, for example
			// Configure takes the bridge start environment from SettingData rather than from its
			// own parameter.
			Singleton<SettingData>.Instance.SetConfiguration(Configuration);
			Singleton<SettingData>.Instance.SetEnv(env);

			
			// A failure to load the NLog settings is only logged, so startup carries on with
			// whatever logging configuration NLog already had.
			try
			{
				LogManager.Configuration = AppSettings.NLogBaseSettings();
			}
			catch (Exception e)
			{
				_logger.LogError(e,"NLogconf Error");
			}
		}

		/// <summary>
		/// 環境名を取得する
		/// ElectronNET 起動時は Angular-CLI 側で設定されている値。それ以外はランチャー側で任意のものを設定する
		/// 環境変数、或いは起動パラメータで指定可能
		/// </summary>
		/// <returns></returns>
		private string GettEnvName() {
            // The constructor cannot await, so every switch query in this method blocks on its
            // task.
            string envname = null;
			try
			{
                // A shortcut switch takes priority over the environment switch; because
                // ParseShortCurUrl defaults env to "production", this path always yields a
                // non-blank name, so the environment variable fallback below is not reached.
                if (ElectronNET.API.Electron.App.CommandLine
                    .HasSwitchAsync(ClientStartArgument.ShortCutKey).GetAwaiter().GetResult())
                {
                    var shortCutKey = ElectronNET.API.Electron.App.CommandLine
                        .GetSwitchValueAsync(ClientStartArgument.ShortCutKey).GetAwaiter().GetResult();
                    string shortCutCuid;
                    string shortCutEnv;
                    string groupKey;
                    ParseShortCurUrl(shortCutKey, out shortCutCuid, out shortCutEnv, out groupKey);
                    envname = shortCutEnv;
                    _logger.LogInformation("[StartUp Parameter] shortCut stert env => " + envname);
                }
                else if (ElectronNET.API.Electron.App.CommandLine
                    .HasSwitchAsync(ClientStartArgument.Environment).GetAwaiter().GetResult())
                {
                    envname = ElectronNET.API.Electron.App.CommandLine
                        .GetSwitchValueAsync(ClientStartArgument.Environment).GetAwaiter().GetResult();

				    _logger.LogInformation("[StartUp Parameter] env => " + envname);
                }

				// Environment variables are only the fallback: a shortcut or an explicit
				// environment switch takes precedence, and LANRAFEN_ENVIRONMENT wins over
				// LANRAFEN_LAUNCHER_CORE_ENVIRONMENT.
				if (string.IsNullOrWhiteSpace(envname))
				{
					envname = System.Environment.GetEnvironmentVariable("LANRAFEN_ENVIRONMENT")
                        ?? System.Environment.GetEnvironmentVariable("LANRAFEN_LAUNCHER_CORE_ENVIRONMENT");
                    _logger.LogInformation("[Environment Variable] env => " + envname);
                }
				// Only reached with null when neither environment variable is set, giving
				// "production".
				return envname ?? defaultEnvName;
			}
			catch (Exception e)
			{
				// Any failure while querying the Electron command line falls back to "production"
				// instead of stopping the constructor.
				_logger.LogError("[GettEnvName Error] " + e.Message);
				_logger.LogError(e.StackTrace ?? "");
				return defaultEnvName;
			}
		}

		/// <summary>
		/// configプロパティ
		/// </summary>
		public IConfiguration Configuration { get; }

		/// <summary>
		/// サービスを設定する
		/// </summary>
		/// <param name="services">サービスコレクション</param>
		public void ConfigureServices(IServiceCollection services)
		{
			_logger.LogInformation("===== Start Launcher =====");

			// Consent is never required and SameSite None is allowed, so cookies are issued
			// without a consent step.
			services.Configure<CookiePolicyOptions>(options => {
				options.CheckConsentNeeded = context => false;
				options.MinimumSameSitePolicy = Microsoft.AspNetCore.Http.SameSiteMode.None;
			});

			services.AddSingleton<ILoginUserDataHelper,LoginUserDataHelper>();
			services.AddSingleton<IUserSettingDataHelper,UserSettingDataHelper>();
			services.AddSingleton<IWindowControlHelper,WindowControlHelper>();

			// Every name in LanguageDefine becomes a supported culture for both formatting and UI
			// text, and the default culture comes from LauncherDefaultOption.Language.
			services.Configure<RequestLocalizationOptions>(options => {
				string launcherDefaultLanguage = LauncherDefaultOption.Language.ToString();
				List<CultureInfo> languages = new List<CultureInfo>();
				foreach(string lang in Enum.GetNames(typeof(LanguageDefine))) {
					languages.Add(new CultureInfo(lang));
				}
				options.DefaultRequestCulture = new RequestCulture(launcherDefaultLanguage, launcherDefaultLanguage);
				options.SupportedCultures = languages;
				options.SupportedUICultures = languages;

			});
			
			// APIリクエストクライアント
			var protocolUrl = Configuration.GetConnectionString("Protocol");
			// The base address is applied inside the factory callback, so the URI is parsed each
			// time a "Protocol" client is created, not at registration.
			services.AddHttpClient("Protocol", c => {
				c.BaseAddress = new Uri(protocolUrl);
			});

			// A non-blank basic-login value is passed to the Electron host hook; a blank one
			// leaves the hook uncalled.
			string idpw = AppSettings.Values[AppSettings.BasicLogin];
			if(!string.IsNullOrWhiteSpace(idpw)) {
				_logger.LogInformation("basic_login_account => on");
				ElectronNET.API.Electron.HostHook.Call("basic_login_account", idpw);
			}
			
			// アップデートしないオプションが有効か?
			if(ElectronNET.API.Electron.App.CommandLine
			.HasSwitchAsync(ClientStartArgument.NoUpdate).GetAwaiter().GetResult() ) {
				// This must run before the IProtocolRequester factory below is first invoked,
				// because that factory reads the field when it resolves the requester.
				_playableVersionCheck = false;
                _logger.LogInformation("[StartUp Parameter] noupdate.");
			}
			
			// Registered through a factory so the version check flag, which the container cannot
			// supply, can be passed to the ProtocolRequester constructor.
			services.AddSingleton<IProtocolRequester>(x => 
				new ProtocolRequester(x.GetRequiredService<IHttpClientFactory>(), x.GetRequiredService<ILogger<ProtocolRequester>>(),_playableVersionCheck)
			);

			services.AddControllersWithViews();
			// Data annotation messages for every type resolve from the single SharedResource
			// resource set in the Resources assembly.
			services.AddRazorPages().AddViewLocalization().AddDataAnnotationsLocalization(options => {
				options.DataAnnotationLocalizerProvider = (type, factory) =>
					factory.Create("SharedResource", typeof(Resources.SharedResource).GetTypeInfo().Assembly.GetName().Name);
			});
			
			// ブリッジサービスの設定
			services.AddBridgeService();
			
			// シグナル操作ヘルパー
			services.AddSingleton<ISignalControlHelper>(x => {
				// Built by a factory so only the logger is injected into SignalControlHelper.
				return new SignalControlHelper(x.GetRequiredService<ILogger<SignalControlHelper>>());
				});

			// ソーシャルデータヘルパー
			services.AddSingleton<ISocialDataHelper, SocialDataHelper>();
			// AppHelper supplies the bridge instruction callback, the app status and the show,
			// hide and quit actions used throughout Configure.
			services.AddSingleton<IAppHelper,AppHelper>();
		}

		/// <summary>
		/// サービスを設定する
		/// </summary>
		/// <param name="app">アプリケーションビルダー</param>
		/// <param name="env">ホスティング環境</param>
		/// <param name="loggerFactory">ロガーファクトリー</param>
		/// <param name="bridgeServiceCommunicator">ブリッジサービスコミュニケーター</param>
		/// <param name="windowControlHelper">ウィンドウコントロールヘルパー</param>
		/// <param name="userSettingDataHelper">ユーザー設定データヘルパー</param>
		/// <param name="protocolRequester">プロトコルリクエスター</param>
		/// <param name="appHelper">アプリケーションヘルパー</param>
		public void Configure(IApplicationBuilder app, 
							  IWebHostEnvironment env, 
							  ILoggerFactory loggerFactory,
							  IBridgeServiceCommunicator bridgeServiceCommunicator,
							  IWindowControlHelper windowControlHelper,
							  IUserSettingDataHelper userSettingDataHelper,
							  IProtocolRequester protocolRequester,
							  IAppHelper appHelper)
		{
			// The injected services are kept in fields because IPC, tray and bridge callbacks
			// registered later run outside this method and need them.
			this._env = env;
			
			_userSettingDataHelper = userSettingDataHelper;
			_windowControlHelper = windowControlHelper;
			_protocolRequester = protocolRequester;
			_appHelper = appHelper;
			_bridgeService = bridgeServiceCommunicator;
            

            // In standalone mode the completion callback is never registered, so
            // _bridgeServiceReady stays false and WindowStartup only ever shows the init window.
            if ( !AppSettingsExtension.IsStandAloneMode(Configuration) ) {
                // スタンドアロンではbridgeserviceと通信させない.
                _bridgeService.SetBridgeServiceCompleted(SetBridgeServiceReady);
                _bridgeService.SetAppInstruction(_appHelper.BridgeServiceAction);
			    // The bridge starts on a background task so Configure returns without waiting; the
			    // content group key switch, when present, is passed along and otherwise an empty
			    // string is used.
			    Task.Run(async ()=> {
                    string groupKey = "";
                    if (await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ContentGroupKey)) {
                        groupKey = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.ContentGroupKey);
                    }
				    await _bridgeService.Start(Singleton<SettingData>.Instance.env.EnvironmentName,groupKey);
			    });
            }

			_logger.LogInformation("env : " + env.EnvironmentName);
			if(env.IsDevelopment() || env.IsLocal()) {
				app.UseDeveloperExceptionPage();
			} else {
				app.UseExceptionHandler("/Home/Error");
			}

			// The options configured in ConfigureServices are fetched and extended here;
			// AddInitialRequestCultureProvider inserts the settings-based provider at the front,
			// so the user's saved language is checked before query, cookie and header providers.
			var options = app.ApplicationServices.GetService<Microsoft.Extensions.Options.IOptions<RequestLocalizationOptions>>().Value;
			options.AddInitialRequestCultureProvider(new SettingsRequestCultureProvider(loggerFactory.CreateLogger<SettingsRequestCultureProvider>(),_userSettingDataHelper));
			app.UseRequestLocalization(options);
			app.UseCookiePolicy();
			app.UseStaticFiles();
			
			// Electron の未ハンドル例外
			app.UseMiddleware<ElectronNetUnhandledExceptionMiddleware>();
			
			app.UseRouting();

			app.UseEndpoints(endpoints => {
				endpoints.MapControllerRoute(
					name: "default",
					pattern: "{controller=Home}/{action=Index}/{id?}");
			});

			_logger.LogInformation("start launcher");
			// Keeping the process alive with no windows open is what lets the launcher continue in
			// tray-only mode and reopen windows later.
			ElectronNET.API.Electron.WindowManager.IsQuitOnWindowAllClosed = false;

			// Runs off the request thread so startup IPC, tray and window work does not block
			// Configure.
			Task.Run(async ()=> {
			    // Native access setup failing on an unsupported platform is logged as a warning
			    // and startup continues.
			    try { WinNativeAccess.Init(); } catch (PlatformNotSupportedException e) { _logger.LogWarning(e.Message); }
				// こちらは Startのタイミングでは API が初期化されていないので、
				// メソッド内で使う API がないか、または、そのタイミング内で用いる事が明確なもののみ使ってOK
				this._bridgeService.SendLauncherAction<LauncherActionResponseModel>(
					LauncherAction.LauncherInitialized,
					new LauncherActionRequestModel());
                // Developer tooling is enabled for development and local environments, matching
                // the exception page choice above.
                _windowControlHelper.Init(env.IsDevelopment() || env.IsLocal());

				// Handlers are registered before any window is created so their IPC messages are
				// not missed.
				this.SecondInstanceSetup();
				this.SetInitEvent();
				_appHelper.SetStartupTray(StartupTray);

				if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ShortCutKey)) {
					string shortCutKey = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.ShortCutKey);
                    if (!string.IsNullOrWhiteSpace(shortCutKey)) {
                        string cuid;
                        string shortCutEnv;
                        string groupKey;
                        ParseShortCurUrl(shortCutKey, out cuid, out shortCutEnv, out groupKey);

					    _logger.LogInformation("shortCutKey="+shortCutKey+" cuid="+cuid+" env="+shortCutEnv+" groupKey="+groupKey);
                        // For example, a shortcut naming "staging" while the app runs as
                        // "production" relaunches with the staging environment and returns, so the
                        // switches below are not processed in this instance.
                        if (!string.IsNullOrWhiteSpace(shortCutEnv) && (shortCutEnv != _env.EnvironmentName)) {
						    // 環境が違うなら一旦環境を入れ替えて再起動
						    this.Relaunch(shortCutEnv, cuid, groupKey);
						    return;
                        }
					    this._windowControlHelper.SetShortCutCuid(cuid);
                    }
				}

				// Handled after the shortcut, so an explicit cuid switch overrides a cuid taken
				// from the shortcut.
				if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.CuidKey)) {
					string cuid = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.CuidKey);
					if(!string.IsNullOrWhiteSpace(cuid)) {
						this._windowControlHelper.SetShortCutCuid(cuid);
					}
				}

				if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ContentGroupKey)) {
					string groupKey = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.ContentGroupKey);
					if(!string.IsNullOrWhiteSpace(groupKey)) {
						this._userSettingDataHelper.SetContentGroupKey(groupKey);
					}
				}

				// A forced update takes precedence over both tray and window start; without it,
				// the tray switch starts with no window and status TrayOnly.
				if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ForceUpdate)) {
					string forceUpdateReqId = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.ForceUpdate);
					await this._appHelper.SendUpdateLauncher(forceUpdateReqId);
				} else {
					if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.Tray)) {
						this._appHelper.SetAppStatus(AppStatus.TrayOnly);
						this.StartupTray();
					} else {
						await this.WindowStartup();
					}
				}
			});
		}
		
		/// <summary>
		/// Registers the handler for a second launch of the app: a shortcut for another environment
		/// broadcasts "quit_for_reboot" to every window and relaunches, otherwise the app is shown
		/// and WindowStartup picks the window.
		/// </summary>
		public void SecondInstanceSetup() {
			ElectronNET.API.Electron.IpcMain.On("second_instance_start", async (args) =>  
				{	
					if(await ElectronNET.API.Electron.App.CommandLine.HasSwitchAsync(ClientStartArgument.ShortCutKey)) {
						string shortCutKey = await ElectronNET.API.Electron.App.CommandLine.GetSwitchValueAsync(ClientStartArgument.ShortCutKey);
                        if (!string.IsNullOrWhiteSpace(shortCutKey)) {
                            string cuid;
                            string shortCutEnv;
                            string groupKey;
                            ParseShortCurUrl(shortCutKey, out cuid, out shortCutEnv, out groupKey);

                            _logger.LogInformation("shortCutKey="+shortCutKey+" cuid="+cuid+" env="+shortCutEnv+" groupKey="+groupKey+" app_env="+this._env.EnvironmentName);
                            if (!string.IsNullOrWhiteSpace(shortCutEnv) && (shortCutEnv != this._env.EnvironmentName)) {
                                var windows = this._windowControlHelper.GetWindows();
                                foreach (ElectronNET.API.BrowserWindow window in windows) {
                                    ElectronNET.API.Electron.IpcMain.Send(window, "quit_for_reboot");
                                }
                                Relaunch(shortCutEnv, cuid, groupKey);
                                return;
                            }
                            this._windowControlHelper.SetShortCutCuid(cuid);
                        }
					}

					// Skipped while ActiveApp is already running WindowStartup, which avoids
					// creating duplicate windows.
					if(this._isStartActiveApp) {
						return;
					}
					AppStatus appStatus = this._appHelper.GetAppStatus();

					// A quitting or failed app is not shown again; WindowStartup applies the same
					// two checks and returns early.
					if(AppStatus.Quiting != appStatus && AppStatus.Error != appStatus) {
						this._appHelper.ShowApp();
					}
					await this.WindowStartup();
				}
			);
		}

		/// <summary>
		/// The isStratupTray flag makes this run once, so the tray icon and its click handler are
		/// attached a single time even though Configure and the tray switch can both reach it.
		/// </summary>
		public void StartupTray() {
			if(!this._appHelper.isStratupTray()) {
				this._appHelper.SetIsStartupTray(true);
				List<MenuItem> menuItemList;
				// Menu items already on the tray are reused; only an empty tray gets the default
				// open and quit items.
				if(ElectronNET.API.Electron.Tray.MenuItems.Count == 0) {
					menuItemList = new List<MenuItem>();
					menuItemList.Add(new MenuItem(){Label = AppDefine.AppName+ " を開く" , Click = ActiveApp});
					menuItemList.Add(new MenuItem(){Label="終了", Click = QuitApp});
				} else {
					menuItemList = ElectronNET.API.Electron.Tray.MenuItems.ToList<MenuItem>();
				}
				ElectronNET.API.Electron.Tray.Show(System.IO.Path.Combine(this._env.ContentRootPath, "wwwroot/img/icon32.png"), menuItemList.ToArray());
				ElectronNET.API.Electron.Tray.SetToolTip(AppDefine.AppName);
				ElectronNET.API.Electron.Tray.OnClick += (ElectronNET.API.TrayClickEventArgs eventArgs, Rectangle rectangle) => {
					ActiveApp();
				};
			}
		}
		
		/// <summary>
		/// async void because it is used as a menu click delegate; the flag is cleared only after
		/// WindowStartup completes.
		/// </summary>
		private async void ActiveApp() {
			if(this._isStartActiveApp) {
				return;
			}
			this._isStartActiveApp = true;

			this._logger.LogInformation("ActiveApp()");
			await this.WindowStartup();

			this._isStartActiveApp = false;
		}


		private void QuitApp() {
			this._appHelper.QuitApp();
		}


		/// <summary>
		/// ブリッジサービスの開始準備
		/// </summary>
		private void SetBridgeServiceReady()
		{
			// The read and write delegates must be set before LoadData so the settings are read
			// through the bridge, and the ready flag is set last so WindowStartup never sees a
			// ready bridge with unloaded settings.
			this._userSettingDataHelper.SetBridgeServiceMethod(this.WriteSettingBridge,this.ReadSettingBridge);
			this._userSettingDataHelper.LoadData();
			this._bridgeServiceReady = true;
		}
		/// <summary>
		/// Blocks on a synchronous bridge round trip and returns the settings text the bridge sent
		/// back for the given file.
		/// </summary>
		string ReadSettingBridge(string targetFile) {
			var response = this._bridgeService.SendLauncherActionSync<ReadTotalSettingRequestModel,ReadTotalSettingResponseModel>(
						new ReadTotalSettingRequestModel() {
							targetFile = targetFile
						});
			return response.totalSetting;
		}
		/// <summary>
		/// Sends the settings text to the bridge for the given file and waits synchronously for the
		/// call to complete.
		/// </summary>
		void WriteSettingBridge(string targetFile,string userData) {
			this._bridgeService.SendLauncherActionSync<WriteUserSettingRequestModel>(
					new WriteUserSettingRequestModel() {
							targetFile = targetFile,
							userData = userData
			});
		}

        /// <summary>
        /// Chooses which window to focus or create. Before the bridge is ready only the init window
        /// is focused or created; once ready, an existing main window is focused and sent any
        /// pending shortcut cuid, an existing login window is focused, and otherwise a completed
        /// login opens the main window while any other progress opens the login window.
        /// </summary>
        public async Task WindowStartup()
        {
			AppStatus appStatus = this._appHelper.GetAppStatus();
			if(AppStatus.Quiting == appStatus || AppStatus.Error == appStatus) {
				return;
			}
			
			// Leaving TrayOnly for Nomal happens only when a window is about to be created, not
			// when an existing one is focused.
			if(!this._bridgeServiceReady) {
				if(this._windowControlHelper.ExistWindow(WindowType.Init)) {
					// InitWindow が存在する場合
					var initWindow = this._windowControlHelper.GetWindow(WindowType.Init);
					initWindow?.Focus();
                }
				else {
					// InitWindow が存在しない場合
					if(AppStatus.TrayOnly == this._appHelper.GetAppStatus()) {
						this._appHelper.SetAppStatus(AppStatus.Nomal);
					}
					await this._windowControlHelper.CreateInitWindow();
				}
			} else {
				// During maintenance or update no window is created or focused here.
				if(AppStatus.Maintenance == appStatus || AppStatus.Update == appStatus) {
					return;
				}
				// ブリッジサービスの準備完了
				if(this._windowControlHelper.HasRootWindow()) {
					// MainWindow か LoginWindowがある
					var mainWindow = this._windowControlHelper.GetWindow(WindowType.Main);
					if(mainWindow != null) {
						mainWindow.Focus();
						string shortCutCuid = this._windowControlHelper.PickShortCutCuid();
						if(!string.IsNullOrWhiteSpace(shortCutCuid)) {
							ElectronNET.API.Electron.IpcMain.Send(mainWindow, "start_contents_shortcut", shortCutCuid);
						}
					} else {
						var loginWindow = this._windowControlHelper.GetWindow(WindowType.Login);
						if(loginWindow != null) {
							loginWindow.Focus();
						}
					}
				} else {
					if(AppStatus.TrayOnly == this._appHelper.GetAppStatus()) {
						this._appHelper.SetAppStatus(AppStatus.Nomal);
					}
					// まだ開いてない場合
					var loginProggress = this._userSettingDataHelper.GetLoginProggress();
					if(LauncherLoginProgress.Completed == loginProggress ) {
						// ブリッジサービスの認証後なら、MainWindowを開いて初期化
						await this._windowControlHelper.CreateMainWindow("");
					} else {
						// 認証前ならば、LoginWindowを開いて
						await this._windowControlHelper.CreateLoginWindow(false);
					}
				} 
			}
        }
		public void SetInitEvent()
		{
			// エレクトロンの通信可能か判定
			if (!ElectronNET.API.HybridSupport.IsElectronActive) {
				return;
			}

			/**
			 * ウインドウ操作関係のレシーバー設定
			 **/
			// 閉じる
			ElectronNET.API.Electron.IpcMain.On("act_window_close", (args) =>
			{
                this._logger.LogDebug("[IPC SEND] window close:" + args);
				// A message naming an unknown window type leaves windowType at the enum's default
				// value.
				Enum.TryParse(((string) args),out WindowType windowType);
				// Closing the main window only hides the app; other windows are closed, and
				// closing the maintenance window also moves the app to TrayOnly.
				if(windowType == WindowType.Main) {
					this._appHelper.HideApp();
				} else {
					if(windowType == WindowType.Maintenance) {
						this._appHelper.SetAppStatus(AppStatus.TrayOnly);
					}
					this._windowControlHelper.CloseWindow(windowType);
				}
			});

			// 最小化
			ElectronNET.API.Electron.IpcMain.On("act_window_min", (args) =>
			{
                this._logger.LogDebug("[IPC SEND] window min:" + args);
				ElectronNET.API.BrowserWindow window = this._windowControlHelper.GetWindowByTypeName((string)args);
				if(window != null) {
					window.Minimize();
				}
			});

			// 最大化,　縮小
			ElectronNET.API.Electron.IpcMain.On("act_window_max", async (args) =>
			{
                this._logger.LogDebug("[IPC SEND] window max:" + args);
				ElectronNET.API.BrowserWindow window = this._windowControlHelper.GetWindowByTypeName((string)args);
				if(window != null) {
					// Toggles the window: a maximized window is restored, any other window is
					// maximized.
					if(await window.IsMaximizedAsync()) {
						window.Unmaximize();
					} else {
						window.Maximize();
					}
				}
			});

			// トーストクリック
			ElectronNET.API.Electron.IpcMain.On("toast_click", async (args) =>
			{
                this._logger.LogDebug("[IPC SEND] toast_click");
				await this._windowControlHelper.CloseWindow(WindowType.Toast);
			});

			// メンンテナンス案内
			ElectronNET.API.Electron.IpcMain.On("send_maintenance", (args) =>
			{
                this._logger.LogDebug("[IPC SEND] send_maintenance");
				// Both arguments are passed as null, so maintenance mode is entered without extra
				// details from the renderer.
				this._appHelper.MaintenanceMode(null,null);
			});

			// メッセージ付きエラー
			ElectronNET.API.Electron.IpcMain.On("javascript_error_msg", async (args) =>
			{
                this._logger.LogDebug("[IPC SEND] javascript_error_msg : " + args);
				await this._windowControlHelper.ShowDebugErrorDialog((string) args);
			});

			//モーダルを閉じる
			ElectronNET.API.Electron.IpcMain.On("window_modal_clicked", async (args) =>
			{
                this._logger.LogDebug("[IPC SEND] window_modal_clicked  windowType: " + args);
				var window = this._windowControlHelper.GetWindowByTypeName((string)args);

				// Forwards the click to every child window of the named window; an unknown name or
				// a window with no children does nothing.
				if (window != null) {
					var windows = await window.GetChildWindowsAsync();
					if (windows.Count == 0) {
						return;
					}
					foreach (var w in windows) {
						ElectronNET.API.Electron.IpcMain.Send(w, "parent_modal_clicked", "");
					}
				}
			});

			ElectronNET.API.Electron.IpcMain.On("is_bridgeservice_start_completed", async (args) =>
			{
                this._logger.LogDebug("[IPC SEND] is_bridgeservice_start_completed");
				// Ignored until the bridge has completed, and the _lancherInit flag allows the
				// login window to be created only once no matter how often the renderer asks.
				if (!this._bridgeServiceReady) return;
				
				if (this._lancherInit) return;
				this._logger.LogDebug("[BridgeServiceReady] completed");
				this._lancherInit = true;
				
				var loginWindow = await this._windowControlHelper.CreateLoginWindow(false);
				// The init window is closed only once the login window is ready to show, after the
				// quit pause is set.
				loginWindow.OnReadyToShow += async () => {
					this._windowControlHelper.SetAppQuitPause(true);
					await this._windowControlHelper.CloseWindow(WindowType.Init);
				};
			});
		}

        /// <summary>
        /// Skips the first AppDefine.URLProtocol.Length characters without checking them, then
        /// splits the rest on "/". For example, the prefix followed by "abc/staging/g1" gives cuid
        /// "abc", env "staging", groupkey "g1"; followed by just "abc" it gives env "production"
        /// and an empty group key; a key no longer than the prefix leaves all three at their
        /// defaults.
        /// </summary>
        private void ParseShortCurUrl(string shortCutKey, out string cuid, out string env, out string groupkey) {
            cuid = "";
            env = defaultEnvName;
            groupkey = "";
            if (shortCutKey.Length > AppDefine.URLProtocol.Length) {
                var afterUrl = shortCutKey.Substring(AppDefine.URLProtocol.Length);
                var splitUrl = afterUrl.Split("/");
                cuid = splitUrl[0];
                if (splitUrl.Length > 1 && (!string.IsNullOrWhiteSpace(splitUrl[1]))) {
                    env = splitUrl[1];
                }
                if (splitUrl.Length > 2 && (!string.IsNullOrWhiteSpace(splitUrl[2]))) {
                    groupkey = splitUrl[2];
                }
            }
        }

		/// <summary>
		/// Passes the environment and cuid as explicit switches, so the new process takes its
		/// environment from the environment switch instead of a shortcut; the group key switch is
		/// added only when non-blank.
		/// </summary>
		private void Relaunch(string shortcutEnv, string cuid, string groupKey) {
			var args = new List<string>();
			args.Add("/args");
			args.Add("--" + ClientStartArgument.Environment + "=" + shortcutEnv);
			args.Add("--" + ClientStartArgument.CuidKey + "=" + cuid);
            if (!string.IsNullOrWhiteSpace(groupKey)) {
			    args.Add("--" + ClientStartArgument.ContentGroupKey + "=" + groupKey);
            }
			var options = new ElectronNET.API.Entities.RelaunchOptions() {
				Args = args.ToArray()
			};
            this._logger.LogInformation(string.Format("Relaunch() options={0}",options));
			ElectronNET.API.Electron.App.Relaunch(options);
			// Electron's relaunch only schedules a new process for after this one exits, so the
			// app is quit explicitly here.
			this.QuitApp();
		}
	}
}
