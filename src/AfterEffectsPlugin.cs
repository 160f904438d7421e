/*
 * Drives a desktop client application from a host plugin framework. It sends keyboard shortcuts,
 * or script text built from embedded JSON templates, through a communication service. Load
 * resolves singleton services from a DryIoc container, initialises configuration and
 * communication, loads shortcut and menu dictionaries in English, and reads every template into
 * memory. It also arms a timer that retries connecting while the application runs. Once connected,
 * the application's language is queried and, if it isn't English, the dictionaries are reloaded; a
 * background task then fills the preset and panel lists. RunCommand and ApplyAdjustment route each
 * action name to a helper that fills a template and sends it. GetActionParameterValues serves the
 * cached lists, whose shared state is guarded by two lock objects.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Timers;

    using DryIoc;

    public class AfterEffectsPlugin : AdobePlugin
    {
        #region Private fields

        /// <summary>
        /// Default wait for every SendAndReceive call made here, both the language query and the
        /// panel info probe, and the default ioTimeoutMs of SendCommandAndDiscardResponse.
        /// </summary>
        private const Int32 DefaultIoTimeoutMs = 5000;

        private readonly String supportUrl = AfterEffectsConstants.Plugin.SupportUrl;

        /// <summary>
        /// Cache for GetViewCommands. It stays null until the first call builds it, and is never
        /// cleared afterwards.
        /// </summary>
        private PluginActionParameter[] viewCommands = null;

        /// <summary>
        /// Created by the constructor, so the registrations exist before Load calls
        /// ResolveDependencies and SetupManagers resolves a dictionary file.
        /// </summary>
        private Container container = null;

        private IPluginCommunication pluginCommunicationService = null;

        private IListener listenerService = null;

        private IShortcutCommandManager shortcutCommandManagerService = null;

        private IMenuCommandManager menuCommandManagerService = null;

        private IConfigurationManager configurationManagerService = null;

        /// <summary>
        /// Created in Load. Each Elapsed event calls Connect, and a System.Timers.Timer repeats by
        /// default, so attempts continue every ConnectionTimeoutMs until OnCommunicationConnected,
        /// Unload or an application stop halts it.
        /// </summary>
        private System.Timers.Timer connectionTimeoutTimer = null;

        /// <summary>
        /// Time of the last accepted mute or unmute shortcut. Starting at MinValue makes the first
        /// such press always pass the throttle in SendShortcutCommand.
        /// </summary>
        private DateTime lastKeyPress = DateTime.MinValue;

        /// <summary>
        /// Built once under syncPresetCommands and returned unchanged on later calls, sorted by
        /// group and display name.
        /// </summary>
        private PluginActionParameter[] presetCommands = null;

        /// <summary>
        /// Maps each preset root key to the absolute directory it stands for. GetPresetCommands
        /// fills it, storing key-based paths in the list, and ApplyPreset reads it to turn those
        /// paths back into real ones.
        /// </summary>
        private Dictionary<String, String> jsxParameters = new Dictionary<String, String>();

        private PluginActionParameter[] generalCommands = null;

        private PluginActionParameter[] panelCommands = null;

        /// <summary>
        /// Guards panelCommands and isPanelInstalled together, so a host call and the background
        /// refresh never probe and rebuild at the same time.
        /// </summary>
        private readonly Object syncIsPanelInstalled = new Object();

        /// <summary>
        /// Guards presetCommands and jsxParameters across GetPresetCommands and ApplyPreset.
        /// </summary>
        private readonly Object syncPresetCommands = new Object();

        /// <summary>
        /// True once a panel info probe returned a non-empty answer. While it is true and a
        /// non-empty list exists, GetPanelCommands skips probing.
        /// </summary>
        private Boolean isPanelInstalled = false;

        private PluginActionParameter[] compositionCommands = null;

        private PluginActionParameter[] renderQueueCommands = null;

        /// <summary>
        /// Template text keyed by manifest resource name with the assembly prefix removed. It is
        /// filled once in Load, and an entry can be null when its stream could not be opened.
        /// </summary>
        private readonly Dictionary<String, String> resources = new Dictionary<String, String>();

        private PluginActionParameter[] fontCommands = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Only registers types; instances are resolved later in Load, so the services fields stay
        /// null until then.
        /// </summary>
        public AfterEffectsPlugin() => this.RegisterDependencies();

        /// <summary>
        /// The five services are singletons, so ResolveDependencies and any later Resolve return
        /// the same instances.
        /// </summary>
        private void RegisterDependencies()
        {
            this.container = new Container();

            this.container.Register<IConfigurationManager, ConfigurationManager>(Reuse.Singleton);
            this.container.Register<IPluginCommunication, PluginCommunication>(Reuse.Singleton);
            this.container.Register<IListener, Listener>(Reuse.Singleton);
            this.container.Register<IShortcutCommandManager, ShortcutCommandManager>(Reuse.Singleton);
            this.container.Register<IMenuCommandManager, MenuCommandManager>(Reuse.Singleton);
            // Each Resolve of IDictionaryFile returns a new object, so each SetupManagers call
            // loads a fresh one. These settings let DryIoc accept a disposable transient and keep
            // it for disposal with the container.
            this.container.Register<IDictionaryFile, DictionaryFile>(setup: Setup.With(allowDisposableTransient: true, trackDisposableTransient: true));
        }

        /// <summary>
        /// Must run after RegisterDependencies and before any service field is used. Load is its
        /// only caller.
        /// </summary>
        private void ResolveDependencies()
        {
            this.configurationManagerService = this.container.Resolve<IConfigurationManager>();
            this.pluginCommunicationService = this.container.Resolve<IPluginCommunication>();
            this.listenerService = this.container.Resolve<IListener>();
            this.shortcutCommandManagerService = this.container.Resolve<IShortcutCommandManager>();
            this.menuCommandManagerService = this.container.Resolve<IMenuCommandManager>();
        }

        #endregion

        #region AdobePlugin members

        /// <summary>
        /// Brings the application to the foreground only when it is running and not already active;
        /// otherwise nothing happens. ApplyAdjustment calls it before every adjustment it routes.
        /// </summary>
        private void ActivateAfterEffects()
        {
            if (this.ClientApplication.IsRunning())
            {
                if (!this.ClientApplication.IsActive())
                {
                    this.ClientApplication.Activate();
                }
            }
        }

        /// <summary>
        /// The order matters. Installation status is reported first, services are resolved before
        /// their Init calls, and the English dictionaries and resource templates are ready before
        /// any command can arrive. Event handlers are attached before the timer and listener start.
        /// </summary>
        public override void Load()
        {
            this.CheckIsPluginInstalled();

            this.ResolveDependencies();

            // Configuration and the communication file both live under the plugin data directory;
            // the communication service gets the full path to CommunicationFilename.
            this.configurationManagerService.Init(this.GetPluginDataDirectory());
            this.pluginCommunicationService.Init(Path.Combine(this.GetPluginDataDirectory(), AfterEffectsConstants.CommunicationFilename));

            // English is loaded until OnCommunicationConnected learns the real language and
            // possibly reloads the managers.
            this.SetupManagers(AfterEffectsUtils.AdobeLanguageIdentifiers.En);
            ((LocalizationEngine)this.Localization).SetCurrentLanguage(LocalizationEngine.DefaultLanguage);

            this.RegisterAssemblyResources();

            this.connectionTimeoutTimer = new System.Timers.Timer(AfterEffectsConstants.ConnectionTimeoutMs);
            this.connectionTimeoutTimer.Elapsed += this.OnTimedEvent;

            this.pluginCommunicationService.Connected += this.OnCommunicationConnected;
            this.pluginCommunicationService.Disconnected += this.OnPluginCommunicationDisconnected;

            this.ClientApplication.ApplicationStarted += this.OnAdobeAfterEffectsStarted;
            this.ClientApplication.ApplicationStopped += this.OnAdobeAfterEffectsStopped;

            // If the application is already running at load time, retries and listening start
            // here. Otherwise they start in the ApplicationStarted handler.
            if (this.ClientApplication.IsRunning())
            {
                this.connectionTimeoutTimer.Start();
                this.listenerService.StartListening();
            }

            // The handler only traces messages that contain the PanelPrePurge text; every other
            // listener message is ignored here.
            this.listenerService.EventReceived += (sender, e) =>
            {
                if (e.Message.Contains(AfterEffectsConstants.Command.PanelPrePurge))
                {
                    Tracer.Trace(AfterEffectsConstants.Command.PanelPrePurge);
                }
            };
        }

        /// <summary>
        /// Stops retrying before disconnecting, so the timer cannot reconnect mid-teardown, then
        /// stops listening and removes the server port file.
        /// </summary>
        public override void Unload()
        {
            this.connectionTimeoutTimer.Stop();
            this.pluginCommunicationService.Disconnect();
            this.listenerService.StopListening();
            this.configurationManagerService.DeleteServerPortFile();
        }

        /// <summary>
        /// Both managers load from the same dictionary file, read from the latest installed
        /// version's application directory in the given language code, so shortcuts and menu
        /// commands always share one language.
        /// </summary>
        private void SetupManagers(String language)
        {
            var dictionaryFile = this.container.Resolve<IDictionaryFile>();

            dictionaryFile.Load(AfterEffectsHelpers.GetApplicationDirectory(this.AdobeClientApplication.LatestInstalledVersion), language);
            this.shortcutCommandManagerService.Load(dictionaryFile);
            this.menuCommandManagerService.Load(dictionaryFile);
        }

        /// <summary>
        /// Sends the language query and waits up to DefaultIoTimeoutMs. A non-empty answer has its
        /// UTF8 marker text swapped for the UTF16 one and is returned; OnCommunicationConnected
        /// swaps it back before setting the localization language. An empty answer or any exception
        /// falls through to English.
        /// </summary>
        private String GetApplicationLanguage()
        {
            try
            {
                var response = this.pluginCommunicationService.SendAndReceive(AfterEffectsConstants.Command.EvtScriptLanguage, DefaultIoTimeoutMs);
                if (!String.IsNullOrEmpty(response))
                {
                    response = response.Replace(AfterEffectsConstants.Command.Response.UTF8, AfterEffectsConstants.Command.Response.UTF16);
                    Tracer.Trace($"Received [{response}]");

                    return response;
                }
                else
                {
                    Tracer.Warning("No valid data received");
                }
            }
            catch (Exception e)
            { Tracer.Error("An exception occurred while trying to get data", e); }

            Tracer.Warning("Couldn't retrieve a response, assuming the language is English");

            return AfterEffectsUtils.AdobeLanguageIdentifiers.En;
        }

        /// <summary>
        /// Names the shortcut manager does not know are dropped without sending anything.
        /// </summary>
        private void SendShortcutCommand(String shortcutName)
        {
            if (this.shortcutCommandManagerService.TryGetKeyboardShortcut(shortcutName, out var keyboardShortcut))
            {
                switch (shortcutName)
                {
                    // All four mute and unmute keys share one throttle. A press that comes less
                    // than MuteUnmuteDoubleKeyPressThrottleMs after the last accepted one returns
                    // early. With a throttle of T ms, presses at 0, T/2 and T+1 send the first and
                    // third only, because a rejected press does not move lastKeyPress.
                    case AfterEffectsConstants.Shortcut.Key.BackgroundMute:
                    case AfterEffectsConstants.Shortcut.Key.BackgroundUnmute:
                    case AfterEffectsConstants.Shortcut.Key.Mute:
                    case AfterEffectsConstants.Shortcut.Key.Unmute:
                        // Double key press issue workaround
                        if ((DateTime.Now - this.lastKeyPress).TotalMilliseconds < AfterEffectsConstants.MuteUnmuteDoubleKeyPressThrottleMs)
                        {
                            return;
                        }
                        this.lastKeyPress = DateTime.Now;
                        break;
                }

                this.ClientApplication.SendKeyboardShortcut(keyboardShortcut);
            }
        }

        /// <summary>
        /// Routes a single button press. Helpers that take a step value receive 0 here, or ±1 for
        /// frames, and names that match no case are ignored.
        /// </summary>
        public override void RunCommand(String commandName, String parameter)
        {
            switch (commandName)
            {
                case AfterEffectsConstants.Command.KeyboardShortcut:
                    this.SendShortcutCommand(parameter);
                    break;

                case AfterEffectsConstants.Command.Script:
                    this.pluginCommunicationService.Send(AfterEffectsConstants.Command.ScriptPrefix + parameter);
                    break;

                case AfterEffectsConstants.Command.EffectParameter:
                    this.SendEffectParameter(parameter, 0);
                    break;

                case AfterEffectsConstants.Command.PerspectiveNavigate:
                    // The parameter must hold at least one ParameterSeparator, since parts[1] is
                    // read. Only the part after it, the view name, is used for a press.
                    var parts = parameter.Split(AfterEffectsConstants.Characters.ParameterSeparator, StringSplitOptions.None);
                    this.SendViewCommand(parts[1], 0, true);
                    break;

                case AfterEffectsConstants.Command.Perspective:
                    this.SendViewCommand(parameter, 0, true);
                    break;

                case AfterEffectsConstants.Command.PanelParameter:
                    this.SendPanelParameter(parameter, 0);
                    break;

                case AfterEffectsConstants.Command.KnobParameter:
                    this.SendKnobParameter(parameter, 0);
                    break;

                case AfterEffectsConstants.Command.NextFrame:
                    // The same frame template serves both directions; +1 steps forward and -1
                    // steps back.
                    this.SendPreviousNextFrame(1);
                    break;

                case AfterEffectsConstants.Command.PreviousFrame:
                    this.SendPreviousNextFrame(-1);
                    break;

                case AfterEffectsConstants.Command.Workspace:
                    this.SetWorkspace(parameter);
                    break;

                case AfterEffectsConstants.Command.MenuCommand:
                    this.RunMenuCommand(parameter);
                    break;

                case AfterEffectsConstants.Command.Preset:
                    this.ApplyPreset(parameter);
                    break;

                case AfterEffectsConstants.Command.Default:
                    this.RunDefaultCommand();
                    break;

                case AfterEffectsConstants.Command.WorkArea:
                    // The work area press sets the template's BValue to true, while the matching
                    // adjustment sets it false. TimeCode passes no flag, so its BValue placeholder
                    // is left as written.
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.WorkArea, 0, true);
                    break;

                case AfterEffectsConstants.Command.TimeCode:
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.TimeCode, 0);
                    break;

                // Each legacy name is kept as an alias that sends the same view command as its
                // current name.
                case AfterEffectsConstants.Command.ViewFit:
                case AfterEffectsConstants.Command.ViewFitLegacy:
                    this.SendViewCommand(AfterEffectsConstants.View.Fit, 0, true);
                    break;

                case AfterEffectsConstants.Command.ViewFitUpTo100:
                case AfterEffectsConstants.Command.ViewFitUpTo100Legacy:
                    this.SendViewCommand(AfterEffectsConstants.View.FitUpTo100, 0, true);
                    break;

                case AfterEffectsConstants.Command.ViewActualSize:
                case AfterEffectsConstants.Command.ViewActualSizeLegacy:
                    this.SendViewCommand(AfterEffectsConstants.View.ActualSize, 0, true);
                    break;

                case AfterEffectsConstants.Command.ViewReset:
                case AfterEffectsConstants.Command.ViewResetLegacy:
                    this.SendViewCommand(AfterEffectsConstants.View.Reset, 0, true);
                    break;

                case AfterEffectsConstants.Command.ViewCenter:
                case AfterEffectsConstants.Command.ViewCenterLegacy:
                    this.SendViewCommand(AfterEffectsConstants.View.Center, 0, true);
                    break;

                case AfterEffectsConstants.Command.Undo:
                    this.SendShortcutCommand(AfterEffectsConstants.Shortcut.Key.Undo);
                    break;

                case AfterEffectsConstants.Command.Redo:
                    this.SendShortcutCommand(AfterEffectsConstants.Shortcut.Key.Redo);
                    break;
            }
        }

        /// <summary>
        /// Handles encoder turns, where diff is the signed number of steps in one event.
        /// </summary>
        public override void ApplyAdjustment(String adjustmentName, String parameter, Int32 diff)
        {
            this.ActivateAfterEffects();

            // Any step larger than one in either direction is tripled: 2 becomes 6 and -4 becomes
            // -12, while -1, 0 and 1 pass unchanged.
            if (diff < -1 || diff > 1)
            {
                diff *= 3;
            }

            switch (adjustmentName)
            {
                case AfterEffectsConstants.Adjustment.EffectParameter:
                    this.SendEffectParameter(parameter, diff);
                    break;

                // The first part of the parameter is a multiplier parsed as an integer, and a
                // Forward view inverts the direction. For example, a multiplier of 5 with diff 2
                // becomes 6 after tripling, -6 for Forward, and the view gets -30.
                case AfterEffectsConstants.Adjustment.PerspectiveNavigate:
                    var parts = parameter.Split(AfterEffectsConstants.Characters.ParameterSeparator, StringSplitOptions.None);
                    if (parts[1] == AfterEffectsConstants.Command.PerspectiveNavigateForward)
                    {
                        diff *= -1;
                    }
                    this.SendViewCommand(parts[1], Int32.Parse(parts[0]) * diff, false);
                    break;

                case AfterEffectsConstants.Adjustment.PanelParameter:
                    this.SendPanelParameter(parameter, diff);
                    break;

                case AfterEffectsConstants.Adjustment.KnobParameter:
                    this.SendKnobParameter(parameter, diff);
                    break;

                case AfterEffectsConstants.Adjustment.Frame:
                    // The frame direction is inverted: a turn of +1 sends -1 to the frame
                    // template.
                    this.SendPreviousNextFrame(diff * -1);
                    break;

                case AfterEffectsConstants.Adjustment.WorkArea:
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.WorkArea, diff, false);
                    break;

                case AfterEffectsConstants.Adjustment.TimeCode:
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.TimeCode, diff);
                    break;

                case AfterEffectsConstants.Adjustment.ShiftCueMarker:
                    // Cue marker shifts use the inverted diff, so a turn of +2 is tripled to 6 and
                    // sent as -6.
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.ShiftCueMarker, diff * -1);
                    break;

                case AfterEffectsConstants.Adjustment.Keyframe:
                    // Keyframe navigation always moves one keyframe. Any positive diff sends 1,
                    // and zero or negative sends -1.
                    this.SendCommandAndSetDialogValue(AfterEffectsConstants.Template.KeyframeNavigate, diff > 0 ? 1 : -1);
                    break;

                case AfterEffectsConstants.Adjustment.LayerSelection:
                    // Each shortcut-pair case sends one press per event, however large diff is. A
                    // negative diff picks the Decrease key; zero or positive picks the Increase
                    // key.
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseLayerSelection : AfterEffectsConstants.Shortcut.Key.IncreaseLayerSelection);
                    break;

                case AfterEffectsConstants.Adjustment.LayerOrder:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseLayerOrder : AfterEffectsConstants.Shortcut.Key.IncreaseLayerOrder);
                    break;

                case AfterEffectsConstants.Adjustment.Opacity:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseOpacity : AfterEffectsConstants.Shortcut.Key.IncreaseOpacity);
                    break;

                case AfterEffectsConstants.Adjustment.TimelineZoom:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseTimelineZoom : AfterEffectsConstants.Shortcut.Key.IncreaseTimelineZoom);
                    break;

                case AfterEffectsConstants.Adjustment.CompositionZoom:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseCompositionZoom : AfterEffectsConstants.Shortcut.Key.IncreaseCompositionZoom);
                    break;

                case AfterEffectsConstants.Adjustment.NudgeHorizontal:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseNudgeHorizontal : AfterEffectsConstants.Shortcut.Key.IncreaseNudgeHorizontal);
                    break;

                case AfterEffectsConstants.Adjustment.NudgeVertical:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseNudgeVertical : AfterEffectsConstants.Shortcut.Key.IncreaseNudgeVertical);
                    break;

                case AfterEffectsConstants.Adjustment.Rotation:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseRotation : AfterEffectsConstants.Shortcut.Key.IncreaseRotation);
                    break;

                case AfterEffectsConstants.Adjustment.Scale:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseScale : AfterEffectsConstants.Shortcut.Key.IncreaseScale);
                    break;

                case AfterEffectsConstants.Adjustment.BlendingMode:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseBlendingMode : AfterEffectsConstants.Shortcut.Key.IncreaseBlendingMode);
                    break;

                case AfterEffectsConstants.Adjustment.LayerInPoint:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseLayerInPoint : AfterEffectsConstants.Shortcut.Key.IncreaseLayerInPoint);
                    break;

                case AfterEffectsConstants.Adjustment.LayerOutPoint:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseLayerOutPoint : AfterEffectsConstants.Shortcut.Key.IncreaseLayerOutPoint);
                    break;

                case AfterEffectsConstants.Adjustment.TenFrames:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseTenFrames : AfterEffectsConstants.Shortcut.Key.IncreaseTenFrames);
                    break;

                case AfterEffectsConstants.Adjustment.EditPoint:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseEditPoint : AfterEffectsConstants.Shortcut.Key.IncreaseEditPoint);
                    break;

                case AfterEffectsConstants.Adjustment.BrushSize:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseBrushSize : AfterEffectsConstants.Shortcut.Key.IncreaseBrushSize);
                    break;

                case AfterEffectsConstants.Adjustment.Resolution:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseResolution : AfterEffectsConstants.Shortcut.Key.IncreaseResolution);
                    break;

                case AfterEffectsConstants.Adjustment.OutputModuleVersion:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseOutputModuleVersion : AfterEffectsConstants.Shortcut.Key.IncreaseOutputModuleVersion);
                    break;

                case AfterEffectsConstants.Adjustment.OutputModule:
                    this.SendShortcutCommand(diff < 0 ? AfterEffectsConstants.Shortcut.Key.DecreaseOutputModule : AfterEffectsConstants.Shortcut.Key.IncreaseOutputModule);
                    break;

                case AfterEffectsConstants.Adjustment.Zoom:
                    // Zoom is sent as a bare command through Send, without the CommandPrefix and
                    // delimiter replacement that template-based actions get.
                    this.pluginCommunicationService.Send(diff < 0 ? AfterEffectsConstants.Command.ViewZoomOut : AfterEffectsConstants.Command.ViewZoomIn);
                    break;
            }
        }

        /// <summary>
        /// Never returns null. An unknown action name, or a manager not yet resolved because Load
        /// hasn't run (hence the ?.), gives an empty array.
        /// </summary>
        public override PluginActionParameter[] GetActionParameterValues(String actionName)
        {
            PluginActionParameter[] shortcutCommands = null;
            switch (actionName)
            {
                case AfterEffectsConstants.Adjustment.Effect:
                    shortcutCommands = this.shortcutCommandManagerService?.ShortcutCommands;
                    break;

                case AfterEffectsConstants.Adjustment.EffectMenuCommand:
                    shortcutCommands = this.menuCommandManagerService?.MenuCommands;
                    break;

                case AfterEffectsConstants.Adjustment.RenderQueue:
                    shortcutCommands = this.GetRenderQueueCommands();
                    break;
                case AfterEffectsConstants.Adjustment.Font:
                    shortcutCommands = this.GetFontCommands();
                    break;
                case AfterEffectsConstants.Adjustment.View:
                    shortcutCommands = this.GetViewCommands();
                    break;
                case AfterEffectsConstants.Adjustment.Composition:
                    shortcutCommands = this.GetCompositionCommands();
                    break;
                case AfterEffectsConstants.Adjustment.Panel:
                    shortcutCommands = this.GetPanelCommands();
                    break;
                case AfterEffectsConstants.Adjustment.GeneralNoCommand:
                    shortcutCommands = this.GetGeneralCommands();
                    break;
                case AfterEffectsConstants.Adjustment.Preset:
                    shortcutCommands = this.GetPresetCommands();
                    break;
            }

            return shortcutCommands ?? new PluginActionParameter[0];
        }

        #endregion

        #region SDK stuff

        /// <summary>
        /// Reports the error status with a support link only when the panel is missing and the
        /// application is running. A missing panel while the application is stopped reports Normal.
        /// </summary>
        private void CheckIsPluginInstalled()
        {
            if (!AfterEffectsHelpers.PluginInstalled(this.AdobeClientApplication.LatestInstalledVersion) && this.ClientApplication.IsRunning())
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Error, ((LocalizationEngine)this.Localization).GetString(AfterEffectsConstants.Plugin.PanelInstallationError), this.supportUrl);
            }
            else
            {
                this.OnPluginStatusChanged(Zalbevan.PluginStatus.Normal, null, null);
            }
        }

        /// <summary>
        /// The constant CSV is read as consecutive pairs of command name and display name. Integer
        /// division drops a trailing odd field, so 5 fields give 2 entries. The result is cached on
        /// first call without a lock.
        /// </summary>
        private PluginActionParameter[] GetViewCommands()
        {
            if (this.viewCommands == null)
            {
                var pluginActionParameters = new List<PluginActionParameter>();
                var commands = AfterEffectsConstants.PerspectiveCommands.WithoutQuotes.SplitCsv(AfterEffectsConstants.Characters.CsvSeparator);
                for (var j = 0; j < commands.Length / 2; j++)
                {
                    pluginActionParameters.Add(new PluginActionParameter(commands[j * 2], commands[j * 2 + 1], AfterEffectsConstants.CommandGroupNames.View));
                }
                this.viewCommands = pluginActionParameters.ToArray();
            }
            return this.viewCommands;
        }

        #region Actions

        /// <summary>
        /// The name goes into the template in quotes and the step into NumParameterValue. If the
        /// template is missing or empty, nothing is sent.
        /// </summary>
        private void SendPanelParameter(String name, Int32 value)
        {
            var cmd = this.GetResourceContent(AfterEffectsConstants.Template.PanelParameter);
            if (!String.IsNullOrEmpty(cmd))
            {
                cmd = cmd.Replace(AfterEffectsConstants.Placeholder.Command, AfterEffectsConstants.Characters.QuoteText + name + AfterEffectsConstants.Characters.QuoteText)
                    .Replace(AfterEffectsConstants.Parameter.NumParameterValue, value.ToString());
                this.SendCommandAndDiscardResponse(cmd);
            }
        }

        /// <summary>
        /// A null parameter leaves the BValue placeholder untouched. true and false are written as
        /// lowercase true and false.
        /// </summary>
        private void SendCommandAndSetDialogValue(String command, Int32 value, Boolean? parameter = null)
        {
            var cmd = this.GetResourceContent(command);

            cmd = cmd.Replace(AfterEffectsConstants.Parameter.DialogValue, value.ToString());

            if (parameter != null)
            {
                cmd = cmd.Replace(AfterEffectsConstants.Parameter.BValue, parameter.Value.ToString().ToLower());
            }

            this.SendCommandAndDiscardResponse(cmd);
        }

        /// <summary>
        /// Works like SendPanelParameter, but fills the effect parameter template.
        /// </summary>
        private void SendEffectParameter(String name, Int32 value)
        {
            var cmd = this.GetResourceContent(AfterEffectsConstants.Template.EffectParameter);
            if (!String.IsNullOrEmpty(cmd))
            {
                cmd = cmd.Replace(AfterEffectsConstants.Placeholder.Command, AfterEffectsConstants.Characters.QuoteText + name + AfterEffectsConstants.Characters.QuoteText)
                    .Replace(AfterEffectsConstants.Parameter.NumParameterValue, value.ToString());
                this.SendCommandAndDiscardResponse(cmd);
            }
        }

        /// <summary>
        /// Works like SendPanelParameter, but fills the knob parameter template.
        /// </summary>
        private void SendKnobParameter(String name, Int32 value)
        {
            var cmd = this.GetResourceContent(AfterEffectsConstants.Template.KnobParameter);
            if (!String.IsNullOrEmpty(cmd))
            {
                cmd = cmd.Replace(AfterEffectsConstants.Placeholder.Command, AfterEffectsConstants.Characters.QuoteText + name + AfterEffectsConstants.Characters.QuoteText)
                    .Replace(AfterEffectsConstants.Parameter.NumParameterValue, value.ToString());
                this.SendCommandAndDiscardResponse(cmd);
            }
        }

        /// <summary>
        /// A null view becomes an empty string. The step goes into DialogValue, and isCommand is
        /// written in lowercase as the BValue flag.
        /// </summary>
        private void SendViewCommand(String view, Int32 value, Boolean isCommand = false)
        {
            var cmd = this.GetResourceContent(AfterEffectsConstants.Template.View);
            if (!String.IsNullOrEmpty(cmd))
            {
                cmd = cmd.Replace(AfterEffectsConstants.Placeholder.Command, view ?? "")
                    .Replace(AfterEffectsConstants.Parameter.DialogValue, value.ToString())
                    .Replace(AfterEffectsConstants.Parameter.BValue, isCommand.ToString().ToLower());
                this.SendCommandAndDiscardResponse(cmd);
            }
        }

        #endregion

        /// <summary>
        /// Built lazily from its constant CSV in name and display-name pairs like GetViewCommands,
        /// grouped under Composition.
        /// </summary>
        private PluginActionParameter[] GetCompositionCommands()
        {
            if (this.compositionCommands == null)
            {
                var pluginActionParameters = new List<PluginActionParameter>();
                var commands = AfterEffectsConstants.CompositionCommands.WithoutQuotes.SplitCsv(AfterEffectsConstants.Characters.CsvSeparator);
                for (var j = 0; j < commands.Length / 2; j++)
                {
                    pluginActionParameters.Add(new PluginActionParameter(commands[j * 2], commands[j * 2 + 1], AfterEffectsConstants.CommandGroupNames.Composition));
                }

                this.compositionCommands = pluginActionParameters.ToArray();
            }

            return this.compositionCommands;
        }

        /// <summary>
        /// Built lazily in the same pairwise way from QueueCommands, grouped under RenderQueue.
        /// </summary>
        private PluginActionParameter[] GetRenderQueueCommands()
        {
            if (this.renderQueueCommands == null)
            {
                var pluginActionParameters = new List<PluginActionParameter>();
                var commands = AfterEffectsConstants.QueueCommands.WithoutQuotes.SplitCsv(AfterEffectsConstants.Characters.CsvSeparator);
                for (var j = 0; j < commands.Length / 2; j++)
                {
                    pluginActionParameters.Add(new PluginActionParameter(commands[j * 2], commands[j * 2 + 1], AfterEffectsConstants.CommandGroupNames.RenderQueue));
                }
                this.renderQueueCommands = pluginActionParameters.ToArray();
            }
            return this.renderQueueCommands;
        }

        private PluginActionParameter[] GetPresetCommands()
        {
            // The lock serialises the background refresh started on connect with calls from the
            // host, so jsxParameters and presetCommands are built by one scan at a time.
            lock (this.syncPresetCommands)
            {
                if (this.presetCommands != null)
                {
                    return this.presetCommands;
                }

                // Reached only on the first call, or after an earlier scan found nothing to
                // assign, since presetCommands is set at the end of every scan.
                Tracer.Trace("Loading presets");

                var pluginActionParameters = new List<PluginActionParameter>();
                // Cleared so that BuildShortcutsDictionary, which uses Add, can register each root
                // key for this scan.
                this.jsxParameters.Clear();

                // Application presets are scanned before user presets. A root directory that
                // doesn't exist adds no key and no entries.
                this.BuildShortcutsDictionary(
                    Path.Combine(AfterEffectsHelpers.GetApplicationRootDirectory(this.AdobeClientApplication.LatestInstalledVersion), AfterEffectsConstants.PresetsDirectory),
                    AfterEffectsConstants.PresetsDirectory,
                    AfterEffectsConstants.ApplicationPresetsKey,
                    pluginActionParameters);
                this.BuildShortcutsDictionary(
                    Path.Combine(AfterEffectsHelpers.GetUserDirectory(this.AdobeClientApplication.LatestInstalledVersion), AfterEffectsConstants.UserPresetsDirectory),
                    AfterEffectsConstants.UserPresetsDirectory,
                    AfterEffectsConstants.UserPresetsKey,
                    pluginActionParameters);

                // Sorting on group name, then an underscore, then display name keeps each folder's
                // presets together in alphabetical order.
                this.presetCommands = pluginActionParameters.OrderBy(x => x.GroupName + "_" + x.DisplayName).ToArray();
                Tracer.Trace($"{this.presetCommands.Length} preset commands available");

                return this.presetCommands;
            }
        }

        /// <summary>
        /// presetPath is an entry name from GetPresetCommands, with a root key in place of the
        /// absolute directory.
        /// </summary>
        private void ApplyPreset(String presetPath)
        {
            Tracer.Trace($"Apply preset [{presetPath}]");

            var command = this.GetResourceContent(AfterEffectsConstants.Template.Preset);
            if (!String.IsNullOrEmpty(command))
            {
                // If presets have not been listed since startup, jsxParameters is empty, so the
                // key in the path is left in place. A scan under way is waited for.
                lock (this.syncPresetCommands)
                {
                    foreach (var jsxParameter in this.jsxParameters)
                    {
                        presetPath = presetPath.Replace(jsxParameter.Key, jsxParameter.Value);
                    }
                }

                // On Windows each single backslash is doubled. Elsewhere backslashes become
                // forward slashes. On macOS a stored path "KEY\sub\x" becomes "/root\sub\x" after
                // the key swap, then "/root/sub/x".
                if (Helpers.IsWindows())
                {
                    presetPath = presetPath.Replace(AfterEffectsConstants.Characters.SingleBackSlash, AfterEffectsConstants.Characters.DoubleBackSlash);
                }
                else
                {
                    presetPath = presetPath.Replace(AfterEffectsConstants.Characters.BackSlash, AfterEffectsConstants.Characters.ForwardSlash);
                }

                Tracer.Trace($"Apply preset [{presetPath}]");

                // The path is inserted into the template as is, without added quotes.
                command = command.Replace(AfterEffectsConstants.Parameter.CommandText, presetPath);
                this.SendCommandAndDiscardResponse(command);
            }
        }

        /// <summary>
        /// value is the signed frame step. Both RunCommand (±1) and ApplyAdjustment (inverted,
        /// possibly tripled diff) use this template.
        /// </summary>
        private void SendPreviousNextFrame(Int32 value)
        {
            var command = this.GetResourceContent(AfterEffectsConstants.Template.Frame);
            if (!String.IsNullOrEmpty(command))
            {
                command = command.Replace(AfterEffectsConstants.Parameter.DialogValue, value.ToString());
                this.SendCommandAndDiscardResponse(command);
            }
        }

        /// <summary>
        /// A fixed list of eleven entries in declaration order, all in the General group, built on
        /// the first call.
        /// </summary>
        private PluginActionParameter[] GetGeneralCommands()
        {
            if (this.generalCommands == null)
            {
                var pluginActionParameters = new List<PluginActionParameter>();
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Solo, AfterEffectsConstants.CommandDisplayNames.Solo, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Content, AfterEffectsConstants.CommandDisplayNames.Content, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Unmute, AfterEffectsConstants.CommandDisplayNames.Unmute, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.New, AfterEffectsConstants.CommandDisplayNames.New, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Linear, AfterEffectsConstants.CommandDisplayNames.Linear, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Current, AfterEffectsConstants.CommandDisplayNames.Current, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Commas, AfterEffectsConstants.CommandDisplayNames.Commas, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Graph, AfterEffectsConstants.CommandDisplayNames.Graph, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Hold, AfterEffectsConstants.CommandDisplayNames.Hold, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Decimal, AfterEffectsConstants.CommandDisplayNames.Decimal, AfterEffectsConstants.CommandGroupNames.General));
                pluginActionParameters.Add(new PluginActionParameter(AfterEffectsConstants.Command.Last, AfterEffectsConstants.CommandDisplayNames.Last, AfterEffectsConstants.CommandGroupNames.General));

                this.generalCommands = pluginActionParameters.ToArray();
                Tracer.Trace($"{this.generalCommands.Length} general commands available");
            }
            return this.generalCommands;
        }

        #region Actions

        /// <summary>
        /// The menu command text is inserted raw into CommandMenuCommand, without the quotes the
        /// parameter helpers add.
        /// </summary>
        private void RunMenuCommand(String parameter)
        {
            Tracer.Trace($"Run Menu command [{parameter}]");

            var command = this.GetResourceContent(AfterEffectsConstants.Template.MenuCommand);
            if (!String.IsNullOrEmpty(command))
            {
                command = command.Replace(AfterEffectsConstants.Parameter.CommandMenuCommand, parameter);
                this.SendCommandAndDiscardResponse(command);
            }
        }

        /// <summary>
        /// The Default template is sent with no placeholders filled.
        /// </summary>
        private void RunDefaultCommand()
        {
            Tracer.Trace("Run default command");

            var command = this.GetResourceContent(AfterEffectsConstants.Template.Default);
            if (!String.IsNullOrEmpty(command))
            {
                this.SendCommandAndDiscardResponse(command);
            }
        }

        /// <summary>
        /// Built lazily in name and display-name pairs from FontCommands, grouped under Font.
        /// </summary>
        private PluginActionParameter[] GetFontCommands()
        {
            if (this.fontCommands == null)
            {
                var pluginActionParameters = new List<PluginActionParameter>();
                var commands = AfterEffectsConstants.FontCommands.WithoutQuotes.SplitCsv(AfterEffectsConstants.Characters.CsvSeparator);
                for (var j = 0; j < commands.Length / 2; j++)
                {
                    pluginActionParameters.Add(new PluginActionParameter(commands[j * 2], commands[j * 2 + 1], AfterEffectsConstants.CommandGroupNames.Font));
                }
                this.fontCommands = pluginActionParameters.ToArray();
            }
            return this.fontCommands;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Builds the panel list from the panel's info answer. If there is none, it falls back to
        /// the last answer cached on disk, then to the embedded default file. The result is sorted
        /// by group and display name.
        /// </summary>
        private PluginActionParameter[] GetPanelCommands()
        {
            lock (this.syncIsPanelInstalled)
            {
                var panelInfo = "";

                // Once a non-empty list exists it is returned unchanged while the panel is
                // confirmed installed. Otherwise the application is probed once more; when it
                // answers, the list is built from that answer, else the old list is returned.
                if (this.panelCommands != null && this.panelCommands.Length != 0)
                {
                    if (this.isPanelInstalled)
                    {
                        Tracer.Trace("Using cached panel commands");
                        return this.panelCommands;
                    }

                    panelInfo = this.GetPanelInfo();
                    this.isPanelInstalled = !String.IsNullOrEmpty(panelInfo);
                    if (!this.isPanelInstalled)
                    {
                        return this.panelCommands;
                    }
                }

                // If isPanelInstalled is already true here, an earlier build produced an empty
                // list. No probe is made, so panelInfo stays empty and the list is rebuilt from
                // the cached last response.
                if (!this.isPanelInstalled)
                {
                    panelInfo = this.GetPanelInfo();
                    this.isPanelInstalled = !String.IsNullOrEmpty(panelInfo);
                }

                // GetPanelInfo writes every answer it gets to the cache file while the application
                // runs. An empty answer therefore leaves an empty cache, and the embedded default
                // list is used.
                if (String.IsNullOrEmpty(panelInfo))
                {
                    panelInfo = this.GetLastResponse();
                    if (String.IsNullOrEmpty(panelInfo))
                    {
                        Tracer.Trace("No panel info available, using the default list");
                        panelInfo = this.Assembly.ReadTextFile(AfterEffectsConstants.DefaultPanelInfoFilename);
                    }
                }

                // Read anew from the executing assembly on every build, with empty entries
                // dropped. Matching is against the whole raw line, so an entry must equal its line
                // exactly.
                var excludedShortcuts = System.Reflection.Assembly.GetExecutingAssembly()
                    .ReadTextFile(AfterEffectsConstants.ExcludedShortcutsFilename)
                    .Split(new[] { AfterEffectsConstants.ExcludedShortcutsSeparator }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList();

                // Empty lines are dropped by RemoveEmptyEntries before any line is parsed.
                var lines = panelInfo.Split(new[] { AfterEffectsConstants.PanelInfoLineSeparator }, StringSplitOptions.RemoveEmptyEntries);
                var pluginActionParameters = new List<PluginActionParameter>();

                foreach (var line in lines)
                {
                    var subGroupName = "";
                    var fields = line.SplitCsv(AfterEffectsConstants.Characters.CsvSeparator);

                    if (excludedShortcuts.Contains(line))
                    {
                        Tracer.Trace("Skipping excluded shortcut [" + line + "]");
                        continue;
                    }

                    // Two fields give the "Not Set" subgroup. A third field, trimmed of quotes,
                    // names the subgroup, and any other count is logged and skipped.
                    switch (fields.Length)
                    {
                        case 2:
                            subGroupName = "Not Set";
                            break;
                        case 3:
                            subGroupName = fields[2].Trim(AfterEffectsConstants.Characters.Quote);
                            break;
                        default:
                            Tracer.Warning("Unexpected shortcut format [" + line + "]");
                            continue;
                    }

                    // The first field is the command name, the second its display name, and the
                    // group is Panel joined to the subgroup by SubgroupSeparator.
                    pluginActionParameters.Add(new PluginActionParameter(fields[0], fields[1], AfterEffectsConstants.CommandGroupNames.Panel + CommonStrings.SubgroupSeparator + subGroupName));
                }

                var commands = pluginActionParameters.OrderBy(x => x.GroupName + "_" + x.DisplayName).ToArray();
                Tracer.Trace($"{commands.Length} panel commands available");

                this.panelCommands = commands;
                return this.panelCommands;
            }
        }

        /// <summary>
        /// Returns an empty string without I/O when IsRunning reports false. Otherwise it waits up
        /// to DefaultIoTimeoutMs and writes whatever came back, empty or not, to the last-response
        /// file.
        /// </summary>
        private String GetPanelInfo()
        {
            if (!this.IsRunning())
            {
                return String.Empty;
            }

            var response = this.pluginCommunicationService.SendAndReceive(AfterEffectsConstants.Command.PanelInfoList, DefaultIoTimeoutMs);
            this.CacheLastResponse(response);

            return response;
        }

        /// <summary>
        /// The workspace name is inserted raw into the template's DialogText placeholder.
        /// </summary>
        private void SetWorkspace(String workspace)
        {
            Tracer.Trace($"Set workspace [{workspace}]");

            var command = this.GetResourceContent(AfterEffectsConstants.Template.Workspace);
            if (!String.IsNullOrEmpty(command))
            {
                command = command.Replace(AfterEffectsConstants.Parameter.DialogText, workspace);
                this.SendCommandAndDiscardResponse(command);
            }
        }

        /// <summary>
        /// A failed write is only logged, so the probe result still reaches GetPanelCommands.
        /// </summary>
        private void CacheLastResponse(String response)
        {
            try
            {
                var path = Path.Combine(this.GetPluginDataDirectory(), AfterEffectsConstants.LastResponseFilename);
                File.WriteAllText(path, response);
            }
            catch (Exception e)
            {
                Tracer.Warning("Couldn't cache the response", e);
            }
        }

        /// <summary>
        /// Any read failure, such as a missing file, returns null, which GetPanelCommands treats
        /// like an empty answer.
        /// </summary>
        private String GetLastResponse()
        {
            try
            {
                return File.ReadAllText(Path.Combine(this.GetPluginDataDirectory(), AfterEffectsConstants.LastResponseFilename));
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Picks the per-platform action and applies it to every installed version's plugins
        /// directory.
        /// </summary>
        public override Boolean InstallAdmin()
        {
            return this.ExecuteForPanels(true, Helpers.IsMacintosh() ? this.AddPanelFileMacOS : this.AddPanelFileWin);
        }

        public override Boolean UninstallAdmin()
        {
            return this.ExecuteForPanels(false, Helpers.IsMacintosh() ? this.RemovePanelFileMacOS : this.RemovePanelFileWin);
        }

        /// <summary>
        /// Stops at the first directory whose action returns false or throws, and reports false.
        /// With no installed versions the loop is empty and the result is true. The outer catch
        /// covers failures while listing directories, when success is still false.
        /// </summary>
        private Boolean ExecuteForPanels(Boolean doInstall, Func<String, Boolean> action)
        {
            var verb = doInstall ? "Installing" : "Uninstalling";
            var success = false;
            try
            {
                var panelDirs = this.GetPluginsDirectories();
                Tracer.Trace($"{verb} Panel on {panelDirs.Length} directories");
                foreach (var panelDir in panelDirs)
                {
                    try
                    {
                        Tracer.Trace($"{verb} Panel on [{panelDir}]");
                        success = action(panelDir);
                        Tracer.Trace($"{verb}: {success}");
                        if (!success)
                        {
                            return false;
                        }
                    }
                    catch (Exception e)
                    {
                        Tracer.Trace($"{verb} Panel on [{panelDir}] failed", e);
                        // success may still hold an earlier directory's result, so a thrown action
                        // returns false itself.
                        return false;
                    }
                }
                Tracer.Trace($"{verb} Panel done");
                return true;
            }
            catch (Exception e)
            {
                Tracer.Trace($"{verb} Panels failed", e);
                return success;
            }
        }

        /// <summary>
        /// One entry per installed version, in the order AllInstalledVersions yields them; versions
        /// sharing a directory give duplicate entries.
        /// </summary>
        private String[] GetPluginsDirectories()
        {
            var pluginsDirectories = new List<String>();
            foreach (var adobeProduct in this.AdobeClientApplication.AllInstalledVersions)
            {
                pluginsDirectories.Add(AfterEffectsHelpers.GetPluginsDirectory(adobeProduct));
            }
            return pluginsDirectories.ToArray();
        }

        private String GetPanelFilePath(String pluginsDir)
        {
            return Path.Combine(pluginsDir, AfterEffectsConstants.PanelFilename);
        }

        /// <summary>
        /// Overwrites or creates the panel file from the embedded resource. A failure throws and
        /// becomes false in ExecuteForPanels.
        /// </summary>
        private Boolean AddPanelFileWin(String pluginsDir)
        {
            var filename = this.GetPanelFilePath(pluginsDir);
            this.Assembly.ExtractFile(AfterEffectsConstants.PanelFilenameEmbeddedResource, filename);
            return true;
        }

        /// <summary>
        /// A directory without the panel file counts as success, so uninstalling twice still
        /// reports true.
        /// </summary>
        private Boolean RemovePanelFileWin(String pluginsDir)
        {
            var filename = this.GetPanelFilePath(pluginsDir);

            if (File.Exists(filename))
            {
                Tracer.Trace("Deleting panel file [" + filename + "]");
                File.Delete(filename);
            }

            return true;
        }

        private Boolean AddPanelFileMacOS(String pluginsDir)
        {
            return true;
        }

        private Boolean RemovePanelFileMacOS(String pluginsDir)
        {
            return true;
        }

        /// <summary>
        /// Both CommandDelimiter and InvalidCommandDelimiter become CommandDelimiterReplacement,
        /// and ParameterDelimiter becomes DelimiterReplacement. The replacements run before
        /// CommandPrefix is prepended, so the prefix is never rewritten. Every caller here uses the
        /// default send-only path, which returns an empty string.
        /// </summary>
        private String SendCommandAndDiscardResponse(String command, Boolean sendAndReceive = false, Int32 ioTimeoutMs = DefaultIoTimeoutMs)
        {
            var payload = command
                .Replace(AfterEffectsConstants.CommandDelimiter, AfterEffectsConstants.CommandDelimiterReplacement)
                .Replace(AfterEffectsConstants.InvalidCommandDelimiter, AfterEffectsConstants.CommandDelimiterReplacement)
                .Replace(AfterEffectsConstants.ParameterDelimiter, AfterEffectsConstants.DelimiterReplacement);

            if (sendAndReceive)
            {
                return this.pluginCommunicationService.SendAndReceive(AfterEffectsConstants.Command.CommandPrefix + payload, ioTimeoutMs);
            }
            else
            {
                this.pluginCommunicationService.Send(AfterEffectsConstants.Command.CommandPrefix + payload);
                return String.Empty;
            }
        }

        /// <summary>
        /// Runs on a timer thread for each tick until the Connected handler stops the timer.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e) => this.pluginCommunicationService.Connect();

        /// <summary>
        /// The timer is stopped first so no further Connect calls run while the language is
        /// queried. An unsupported language code makes SetCurrentLanguage return false, and the
        /// default language is restored. English keeps the dictionaries loaded in Load.
        /// </summary>
        private void OnCommunicationConnected(Object source, EventArgs e)
        {
            this.connectionTimeoutTimer.Stop();

            var language = this.GetApplicationLanguage();
            if (!language.EqualsNoCase(AfterEffectsUtils.AdobeLanguageIdentifiers.En))
            {
                this.SetupManagers(language);
                if (!((LocalizationEngine)this.Localization).SetCurrentLanguage(language.Replace(AfterEffectsConstants.Command.Response.UTF16, AfterEffectsConstants.Command.Response.UTF8)))
                {
                    ((LocalizationEngine)this.Localization).SetCurrentLanguage(LocalizationEngine.DefaultLanguage);
                }
            }

            // The task result is discarded; the lists it fills are read later under their own
            // locks.
            _ = Helpers.StartNewTask(this.RefreshCommands, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Presets are scanned only while no list exists, so on reconnects this mostly re-runs the
        /// panel probe, which repeats until the panel answers.
        /// </summary>
        private void RefreshCommands()
        {
            this.GetPresetCommands();
            this.GetPanelCommands();
        }

        /// <summary>
        /// Restarts the retry timer so a lost connection is reopened by later Connect calls.
        /// </summary>
        private void OnPluginCommunicationDisconnected(Object sender, EventArgs e) => this.connectionTimeoutTimer.Start();

        /// <summary>
        /// Rechecks installation status now that the application runs, then starts retries and
        /// listening, as Load does for a running application.
        /// </summary>
        private void OnAdobeAfterEffectsStarted(Object applicationStartedSender, ClientApplicationChangedEventArgs applicationStartedEventArgs)
        {
            this.CheckIsPluginInstalled();
            this.connectionTimeoutTimer.Start();
            this.listenerService.StartListening();
        }

        /// <summary>
        /// With the application stopped, CheckIsPluginInstalled reports Normal. The rest mirrors
        /// Unload, with the disconnect here coming before the timer stops.
        /// </summary>
        private void OnAdobeAfterEffectsStopped(Object applicationStoppedSender, ClientApplicationChangedEventArgs applicationStartedEventArgs)
        {
            this.CheckIsPluginInstalled();
            this.pluginCommunicationService.Disconnect();
            this.connectionTimeoutTimer.Stop();
            this.configurationManagerService.DeleteServerPortFile();
            this.listenerService.StopListening();
        }

        /// <summary>
        /// Only subdirectories of the root are walked, so preset files directly in the root are not
        /// listed. Adding the key with Add relies on jsxParameters having been cleared and on the
        /// two scans using different keys.
        /// </summary>
        private void BuildShortcutsDictionary(String currentVersionPath, String categoryName, String directoryKey, List<PluginActionParameter> pluginActionParameters)
        {
            if (!Directory.Exists(currentVersionPath))
            {
                Tracer.Trace($"Couldn't find directory: '{currentVersionPath}'");
                return;
            }

            this.jsxParameters.Add(directoryKey, currentVersionPath);

            var directoryInfo = new DirectoryInfo(currentVersionPath);
            var subDirs = directoryInfo.GetDirectories();

            for (var i = 0; i < subDirs.Length; i++)
            {
                this.BuildShortcutsDictionaryRecursive(subDirs[i], "", pluginActionParameters, categoryName, currentVersionPath, directoryKey);
            }
        }

        /// <summary>
        /// Child folders are visited before this folder's files, and the caller sorts the list
        /// afterwards. For root/A/B/x.erdkp, subDir is "A/B", the group is the category joined to
        /// "A/B" by SubgroupSeparator, the display name is "x", and the stored path has the root
        /// replaced by directoryKey.
        /// </summary>
        private void BuildShortcutsDictionaryRecursive(DirectoryInfo subDirectoryToBrowse, String displayName, List<PluginActionParameter> pluginActionParameters, String categoryName, String rootDirectory, String directoryKey)
        {
            var subDir = subDirectoryToBrowse.Name;
            if (!String.IsNullOrEmpty(displayName))
            {
                subDir = displayName + "/" + subDir;
            }

            foreach (var childDirectory in subDirectoryToBrowse.GetDirectories())
            {
                this.BuildShortcutsDictionaryRecursive(childDirectory, subDir, pluginActionParameters, categoryName, rootDirectory, directoryKey);
            }

            var groupName = categoryName + CommonStrings.SubgroupSeparator + subDir;

            var files = subDirectoryToBrowse.GetFiles("*.erdkp");

            for (var j = 0; j < files.Length; j++)
            {
                var file = files[j];

                // Replace swaps every occurrence of the root path, not only the leading one.
                var path = file.FullName.Replace(rootDirectory, directoryKey);
                if (Helpers.IsMacintosh())
                {
                    // On macOS separators are stored as backslashes. ApplyPreset turns them back
                    // into forward slashes on non-Windows systems.
                    path = path.Replace(AfterEffectsConstants.Characters.ForwardSlash, AfterEffectsConstants.Characters.BackSlash);
                }

                pluginActionParameters.Add(new PluginActionParameter(
                    path,
                    Path.GetFileNameWithoutExtension(file.Name),
                    groupName));
            }
        }

        /// <summary>
        /// Keeps only manifest names that start with "AfterEffectsPlugin." and end in ".json",
        /// keyed by the rest of the name: "AfterEffectsPlugin.Frame.json" is stored as
        /// "Frame.json". A second call would throw on duplicate keys, so Load calls it once.
        /// </summary>
        private void RegisterAssemblyResources()
        {
            const String ResourcePrefix = "AfterEffectsPlugin.";

            var resourceNames = this.Assembly.GetManifestResourceNames().Where(name => name.StartsWith(ResourcePrefix) && name.EndsWith(".json"));

            foreach (var resourceName in resourceNames)
            {
                this.resources.Add(resourceName.Substring(ResourcePrefix.Length), this.ReadResource(resourceName));
            }
        }

        /// <summary>
        /// Reads the whole resource stream as text with StreamReader's default encoding detection.
        /// </summary>
        private String ReadResource(String resourceName)
        {
            using (var s = this.Assembly.GetManifestResourceStream(resourceName))
            {
                // A missing stream is stored as null, which GetResourceContent later reports.
                if (s != null)
                {
                    using (var sr = new StreamReader(s))
                    {
                        return sr.ReadToEnd();
                    }
                }

                Tracer.Warning("Couldn't load resource file: [" + resourceName + "]");
                return null;
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a suffix that was never
        /// registered. A null or empty entry is logged and returned, and most callers then skip
        /// sending.
        /// </summary>
        private String GetResourceContent(String resourceNameSuffix)
        {
            var content = this.resources[resourceNameSuffix];
            if (String.IsNullOrEmpty(content))
            {
                Tracer.Warning("Couldn't load resource file: [" + resourceNameSuffix + "]");
            }

            return content;
        }

        #endregion

        #endregion
    }
}
