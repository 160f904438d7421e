/*
 * Holds the constant text and numbers the plug-in shares: names of files and embedded resources,
 * the framing of messages on the link to After Effects, action and adjustment names,
 * keyboard-preset entries, script template names with the placeholders filled into them, and
 * comma-joined lists of id and name pairs. A message is a prefix from Command, then
 * ParameterDelimiter, then a payload. PluginCommunication ends each message with CommandDelimiter
 * when it sends, and cuts replies at that delimiter when it receives. Most Adjustment values copy
 * a Command value, so an adjustment and the command that runs its parameters share one action
 * name. Every member is const, so each value is copied into every assembly that uses it at build
 * time, and changing a value means rebuilding those assemblies too.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;

    public static class AfterEffectsConstants
    {
        #region Link to After Effects

        /// <summary>
        /// Only a file name. PluginCommunication.Connect reads its port from the file at the path
        /// Init was given, trims the text and parses the rest as an Int32, so such a file must hold
        /// only the decimal port number.
        /// </summary>
        public const String CommunicationFilename = "After_Effects_Service_Port";

        /// <summary>
        /// In milliseconds: 2000 is two seconds.
        /// </summary>
        public const Int32 ConnectionTimeoutMs = 2000;

        /// <summary>
        /// Half a second, in milliseconds.
        /// </summary>
        public const Int32 MuteUnmuteDoubleKeyPressThrottleMs = 500;

        // Every message on the link ends with the command delimiter; in payloads it is replaced,
        // and so is its lower-case form.
        public const String CommandDelimiter = "#EOM#";

        /// <summary>
        /// PluginCommunication.Receive looks for CommandDelimiter with an ordinal, case-sensitive
        /// search, so this lower-case form never ends a message there.
        /// </summary>
        public const String InvalidCommandDelimiter = "#eom#";

        /// <summary>
        /// The added spaces break up the delimiter: a payload holding #EOM# goes out as # EOM #,
        /// which Receive does not cut at, so the message stays whole.
        /// </summary>
        public const String CommandDelimiterReplacement = "# EOM #";

        // Separates a message's prefix from its payload.
        public const String ParameterDelimiter = "|#|";

        /// <summary>
        /// The spaced form of ParameterDelimiter: a payload holding |#| becomes | # |, so the |#|
        /// after the message's prefix remains its only separator.
        /// </summary>
        public const String DelimiterReplacement = "| # |";

        #endregion

        #region Files and resources

        public const String LastResponseFilename = "PanelInfoLastResponse.txt";

        /// <summary>
        /// A manifest resource name joins the root namespace, the folders and the file name with
        /// dots, so moving or renaming the file, or changing the root namespace, changes the name a
        /// lookup needs.
        /// </summary>
        public const String DefaultPanelInfoFilename = "AfterEffectsPlugin.Resources.DefaultPanelInfo.txt";

        public const String ExcludedShortcutsFilename = "AfterEffectsPlugin.Resources.ExcludedShortcuts.txt";

        /// <summary>
        /// Splitting on LF alone leaves a carriage return at the end of every line of a file saved
        /// with CRLF endings, unless the reader trims it.
        /// </summary>
        public const String ExcludedShortcutsSeparator = "\n";

        /// <summary>
        /// Same LF-only rule as ExcludedShortcutsSeparator.
        /// </summary>
        public const String PanelInfoLineSeparator = "\n";

        /// <summary>
        /// The tests expect install to put a file of this name into the Plug-ins folder of every
        /// found version and uninstall to remove each one; any file of this name there, even an
        /// empty one, counts as the panel being present.
        /// </summary>
        public const String PanelFilename = "aeltdaeplugin.aex";

        /// <summary>
        /// Resource name of the same panel file; only the part after "Resources." matches
        /// PanelFilename.
        /// </summary>
        public const String PanelFilenameEmbeddedResource = "AfterEffectsPlugin.Resources.aeltdaeplugin.aex";

        /// <summary>
        /// The tests expect a preset's group name to be this folder name or UserPresetsDirectory,
        /// then ###, then the preset's subfolder with forward slashes, as in Presets###Text/Fades.
        /// </summary>
        public const String PresetsDirectory = "Presets";

        public const String UserPresetsDirectory = "User Presets";

        public const String ApplicationPresetsKey = "%APPLICATION_PRESETS%";

        public const String UserPresetsKey = "%USER_PRESETS%";

        #endregion

        public static class Plugin
        {
            public const String SupportUrl = "https://support.zalbevan.com/after-effects";

            /// <summary>
            /// The tests expect the status line to read Error, then this message, then SupportUrl,
            /// joined by single spaces, while the After Effects process runs without the panel
            /// file.
            /// </summary>
            public const String PanelInstallationError = "The Zalbevan panel is not installed in After Effects. Install the plug-in again and restart After Effects.";
        }

        public static class Command
        {
            /// <summary>
            /// Adjustment below copies several of these values, so changing one here changes those
            /// too.
            /// </summary>
            public const String KeyboardShortcut = "KeyboardShortcut";
            public const String Script = "Script";
            public const String EffectParameter = "EffectParameter";
            public const String PerspectiveNavigate = "PerspectiveNavigate";
            /// <summary>
            /// Lower-case, unlike the action names around it.
            /// </summary>
            public const String PerspectiveNavigateForward = "forward";
            public const String Perspective = "Perspective";
            public const String PanelParameter = "PanelParameter";
            public const String KnobParameter = "KnobParameter";
            public const String NextFrame = "NextFrame";
            public const String PreviousFrame = "PreviousFrame";
            public const String Workspace = "Workspace";
            public const String MenuCommand = "MenuCommand";
            public const String Preset = "Preset";
            public const String Default = "Default";
            public const String WorkArea = "WorkArea";
            public const String TimeCode = "TimeCode";
            public const String ViewFit = "ViewFit";
            /// <summary>
            /// Each *Legacy value holds the words of the command above it in the other order, as
            /// FitView against ViewFit.
            /// </summary>
            public const String ViewFitLegacy = "FitView";
            public const String ViewFitUpTo100 = "ViewFitUpTo100";
            public const String ViewFitUpTo100Legacy = "FitUpTo100View";
            public const String ViewActualSize = "ViewActualSize";
            public const String ViewActualSizeLegacy = "ActualSizeView";
            public const String ViewReset = "ViewReset";
            public const String ViewResetLegacy = "ResetView";
            public const String ViewCenter = "ViewCenter";
            public const String ViewCenterLegacy = "CenterView";
            public const String Undo = "Undo";
            public const String Redo = "Redo";

            // Commands of the general list, which has no command of its own.
            public const String Solo = "Solo";
            /// <summary>
            /// These values equal the CommandDisplayNames members of the same name, so in this list
            /// a command's id and its shown name are the same text.
            /// </summary>
            public const String Content = "Content";
            public const String Unmute = "Unmute";
            public const String New = "New";
            public const String Linear = "Linear";
            public const String Current = "Current";
            public const String Commas = "Commas";
            public const String Graph = "Graph";
            public const String Hold = "Hold";
            public const String Decimal = "Decimal";
            public const String Last = "Last";

            // Messages to and from the After Effects service.
            public const String CommandPrefix = "command" + ParameterDelimiter;
            /// <summary>
            /// A message is a prefix and its payload, and Send adds the delimiter: ScriptPrefix
            /// with a script x goes out as script|#|x#EOM#.
            /// </summary>
            public const String ScriptPrefix = "script" + ParameterDelimiter;
            public const String EvtScriptLanguage = "language" + ParameterDelimiter;
            public const String PanelInfoList = "panelinfo" + ParameterDelimiter;
            /// <summary>
            /// Unlike the prefixes around it, this holds no ParameterDelimiter and is a whole
            /// message.
            /// </summary>
            public const String PanelPrePurge = "PanelPrePurge";
            /// <summary>
            /// Whole messages, each a prefix and a fixed payload: zoom|#|in and zoom|#|out.
            /// </summary>
            public const String ViewZoomIn = "zoom" + ParameterDelimiter + "in";
            public const String ViewZoomOut = "zoom" + ParameterDelimiter + "out";

            public static class Response
            {
                /// <summary>
                /// Encoding names kept as text; PluginCommunication always writes and reads the
                /// link as UTF-8.
                /// </summary>
                public const String UTF8 = "UTF-8";
                public const String UTF16 = "UTF-16";
            }
        }

        // An action that lists parameters carries the value of the command or adjustment that
        // runs them, since the host runs the picked parameter under the same action name.
        public static class Adjustment
        {
            /// <summary>
            /// Several members share a value: Panel and PanelParameter are both PanelParameter,
            /// Font and EffectParameter are both EffectParameter, and Composition and KnobParameter
            /// are both KnobParameter, so code that compares values cannot tell these members
            /// apart.
            /// </summary>
            public const String Effect = Command.KeyboardShortcut;
            public const String EffectMenuCommand = Command.MenuCommand;
            public const String View = Command.Perspective;
            public const String Panel = Command.PanelParameter;
            public const String PanelParameter = Command.PanelParameter;
            public const String Preset = Command.Preset;
            public const String RenderQueue = Command.Script;
            public const String Font = Command.EffectParameter;
            public const String EffectParameter = Command.EffectParameter;
            public const String Composition = Command.KnobParameter;
            public const String KnobParameter = Command.KnobParameter;
            /// <summary>
            /// From here on, values are their own names and match no Command value, except
            /// PerspectiveNavigate, WorkArea and TimeCode, which copy theirs.
            /// </summary>
            public const String GeneralNoCommand = "GeneralNoCommand";
            public const String PerspectiveNavigate = Command.PerspectiveNavigate;
            public const String WorkArea = Command.WorkArea;
            public const String TimeCode = Command.TimeCode;
            public const String Frame = "Frame";
            public const String ShiftCueMarker = "ShiftCueMarker";
            public const String Keyframe = "Keyframe";
            public const String Zoom = "Zoom";
            public const String LayerSelection = "LayerSelection";
            public const String LayerOrder = "LayerOrder";
            public const String Opacity = "Opacity";
            public const String TimelineZoom = "TimelineZoom";
            public const String CompositionZoom = "CompositionZoom";
            public const String NudgeHorizontal = "NudgeHorizontal";
            public const String NudgeVertical = "NudgeVertical";
            public const String Rotation = "Rotation";
            public const String Scale = "Scale";
            public const String BlendingMode = "BlendingMode";
            public const String LayerInPoint = "LayerInPoint";
            public const String LayerOutPoint = "LayerOutPoint";
            public const String TenFrames = "TenFrames";
            public const String EditPoint = "EditPoint";
            public const String BrushSize = "BrushSize";
            public const String Resolution = "Resolution";
            public const String OutputModuleVersion = "OutputModuleVersion";
            public const String OutputModule = "OutputModule";
        }

        public static class Shortcut
        {
            // Entries of the default keyboard preset: group, ENTRY_FIELD_SEPARATOR, entry.
            public static class Key
            {
                /// <summary>
                /// For Undo the group is appMenu4452 and the entry is Undo; no group name holds a
                /// dot, so splitting at the first dot gets both parts back.
                /// </summary>
                public const String Undo = "appMenu4452.Undo";
                public const String Redo = "appMenu4452.Redo";
                public const String Mute = "appMenu4490.Mute";
                public const String Unmute = "appMenu4490.Unmute";
                public const String BackgroundMute = "appMenu4490.BackgroundMute";
                public const String BackgroundUnmute = "appMenu4490.BackgroundUnmute";
                /// <summary>
                /// Each adjustment's pair of entries is Decrease or Increase put before its
                /// Adjustment value, as DecreaseOpacity and IncreaseOpacity for Opacity.
                /// </summary>
                public const String DecreaseLayerSelection = "appMenu4453.DecreaseLayerSelection";
                public const String IncreaseLayerSelection = "appMenu4453.IncreaseLayerSelection";
                public const String DecreaseLayerOrder = "appMenu4453.DecreaseLayerOrder";
                public const String IncreaseLayerOrder = "appMenu4453.IncreaseLayerOrder";
                public const String DecreaseOpacity = "appMenu4453.DecreaseOpacity";
                public const String IncreaseOpacity = "appMenu4453.IncreaseOpacity";
                public const String DecreaseNudgeHorizontal = "appMenu4453.DecreaseNudgeHorizontal";
                public const String IncreaseNudgeHorizontal = "appMenu4453.IncreaseNudgeHorizontal";
                public const String DecreaseNudgeVertical = "appMenu4453.DecreaseNudgeVertical";
                public const String IncreaseNudgeVertical = "appMenu4453.IncreaseNudgeVertical";
                public const String DecreaseRotation = "appMenu4453.DecreaseRotation";
                public const String IncreaseRotation = "appMenu4453.IncreaseRotation";
                public const String DecreaseScale = "appMenu4453.DecreaseScale";
                public const String IncreaseScale = "appMenu4453.IncreaseScale";
                public const String DecreaseBlendingMode = "appMenu4453.DecreaseBlendingMode";
                public const String IncreaseBlendingMode = "appMenu4453.IncreaseBlendingMode";
                public const String DecreaseLayerInPoint = "appMenu4453.DecreaseLayerInPoint";
                public const String IncreaseLayerInPoint = "appMenu4453.IncreaseLayerInPoint";
                public const String DecreaseLayerOutPoint = "appMenu4453.DecreaseLayerOutPoint";
                public const String IncreaseLayerOutPoint = "appMenu4453.IncreaseLayerOutPoint";
                public const String DecreaseTenFrames = "appMenu4454.DecreaseTenFrames";
                public const String IncreaseTenFrames = "appMenu4454.IncreaseTenFrames";
                public const String DecreaseEditPoint = "appMenu4454.DecreaseEditPoint";
                public const String IncreaseEditPoint = "appMenu4454.IncreaseEditPoint";
                public const String DecreaseTimelineZoom = "appMenu4461.DecreaseTimelineZoom";
                public const String IncreaseTimelineZoom = "appMenu4461.IncreaseTimelineZoom";
                public const String DecreaseCompositionZoom = "appMenu4461.DecreaseCompositionZoom";
                public const String IncreaseCompositionZoom = "appMenu4461.IncreaseCompositionZoom";
                public const String DecreaseResolution = "appMenu4461.DecreaseResolution";
                public const String IncreaseResolution = "appMenu4461.IncreaseResolution";
                public const String DecreaseBrushSize = "appMenu4490.DecreaseBrushSize";
                public const String IncreaseBrushSize = "appMenu4490.IncreaseBrushSize";
                public const String DecreaseOutputModuleVersion = "appMenu4490.DecreaseOutputModuleVersion";
                public const String IncreaseOutputModuleVersion = "appMenu4490.IncreaseOutputModuleVersion";
                public const String DecreaseOutputModule = "appMenu4490.DecreaseOutputModule";
                public const String IncreaseOutputModule = "appMenu4490.IncreaseOutputModule";
            }
        }

        // Script templates, registered by their resource name without the "AfterEffectsPlugin." prefix.
        public static class Template
        {
            /// <summary>
            /// With the prefix added, the full manifest name is
            /// AfterEffectsPlugin.Resources.View.json, in the same dotted form as the resource
            /// constants above.
            /// </summary>
            public const String View = "Resources.View.json";
            public const String EffectParameter = "Resources.EffectParameter.json";
            public const String PanelParameter = "Resources.PanelParameter.json";
            public const String KnobParameter = "Resources.KnobParameter.json";
            public const String Frame = "Resources.Frame.json";
            public const String WorkArea = "Resources.WorkArea.json";
            public const String TimeCode = "Resources.TimeCode.json";
            public const String ShiftCueMarker = "Resources.ShiftCueMarker.json";
            public const String KeyframeNavigate = "Resources.KeyframeNavigate.json";
            public const String Preset = "Resources.Preset.json";
            public const String MenuCommand = "Resources.MenuCommand.json";
            public const String Default = "Resources.Default.json";
            public const String Workspace = "Resources.Workspace.json";
        }

        // Placeholders in the script templates.
        public static class Placeholder
        {
            /// <summary>
            /// Same %NAME% form as the Parameter tokens and the preset keys.
            /// </summary>
            public const String Command = "%COMMAND%";
        }

        public static class Parameter
        {
            /// <summary>
            /// Every token is an upper-case word between percent signs, the form also used by
            /// ApplicationPresetsKey, UserPresetsKey and Placeholder.Command.
            /// </summary>
            public const String NumParameterValue = "%NUMVALUE%";
            public const String DialogValue = "%DIALOGVALUE%";
            public const String BValue = "%BVALUE%";
            public const String DialogText = "%DIALOGTEXT%";
            public const String CommandText = "%COMMANDTEXT%";
            public const String CommandMenuCommand = "%MENUCOMMAND%";
        }

        public static class View
        {
            /// <summary>
            /// Lower camel case, unlike the View* command names, which begin with an upper-case
            /// letter.
            /// </summary>
            public const String Fit = "fit";
            public const String FitUpTo100 = "fitUpTo100";
            public const String ActualSize = "actualSize";
            public const String Reset = "reset";
            public const String Center = "center";
        }

        public static class Characters
        {
            public const String ParameterSeparator = ":";
            /// <summary>
            /// Quote and QuoteText hold the same single character, once as a Char and once as a
            /// String; CsvSeparator is the same comma that joins the lists below.
            /// </summary>
            public const Char CsvSeparator = ',';
            public const Char Quote = '"';
            public const String QuoteText = "\"";
            /// <summary>
            /// The C# literal "\\" is a single backslash, so BackSlash and SingleBackSlash hold the
            /// same one-character string, while DoubleBackSlash holds two backslashes.
            /// </summary>
            public const String BackSlash = "\\";
            public const String SingleBackSlash = "\\";
            public const String DoubleBackSlash = "\\\\";
            public const String ForwardSlash = "/";
        }

        public static class CommandGroupNames
        {
            public const String View = "View";
            public const String Composition = "Composition";
            /// <summary>
            /// The only group name here with a space in it.
            /// </summary>
            public const String RenderQueue = "Render Queue";
            public const String Font = "Font";
            public const String General = "General";
            public const String Panel = "Panel";
        }

        public static class CommandDisplayNames
        {
            public const String Solo = "Solo";
            public const String Content = "Content";
            public const String Unmute = "Unmute";
            public const String New = "New";
            public const String Linear = "Linear";
            public const String Current = "Current";
            public const String Commas = "Commas";
            public const String Graph = "Graph";
            public const String Hold = "Hold";
            public const String Decimal = "Decimal";
            public const String Last = "Last";
        }

        // Lists of id,name pairs.
        public static class PerspectiveCommands
        {
            /// <summary>
            /// Split at commas, the list gives 20 items, or 10 pairs: front with Front, back with
            /// Back, and so on up to camera with Active Camera. Position alone makes the pairs, so
            /// no id or name may contain a comma.
            /// </summary>
            public const String WithoutQuotes = "front,Front,back,Back,left,Left,right,Right,top,Top,bottom,Bottom,custom1,Custom View 1,custom2,Custom View 2,custom3,Custom View 3,camera,Active Camera";
        }

        public static class CompositionCommands
        {
            /// <summary>
            /// Twelve items, six pairs; resolutionFactor is shown as Resolution and
            /// motionBlurSamplesPerFrame as Motion Blur Samples.
            /// </summary>
            public const String WithoutQuotes = "frameRate,Frame Rate,duration,Duration,width,Width,height,Height,resolutionFactor,Resolution,motionBlurSamplesPerFrame,Motion Blur Samples";
        }

        public static class QueueCommands
        {
            /// <summary>
            /// Here each id is script text, as app.project.renderQueue.render() shown as Render;
            /// there are 8 items, 4 pairs, and a call with two arguments would add a comma that
            /// shifts every later pair.
            /// </summary>
            public const String WithoutQuotes = "app.project.renderQueue.render(),Render,app.project.renderQueue.pauseRendering(true),Pause Rendering,app.project.renderQueue.stopRendering(),Stop Rendering,app.project.renderQueue.showWindow(true),Show Render Queue";
        }

        public static class FontCommands
        {
            /// <summary>
            /// Twelve items, six pairs, such as fontSize with Font Size.
            /// </summary>
            public const String WithoutQuotes = "fontSize,Font Size,tracking,Tracking,leading,Leading,baselineShift,Baseline Shift,strokeWidth,Stroke Width,horizontalScale,Horizontal Scale";
        }
    }

    public static class FileConstants
    {
        /// <summary>
        /// A dot: a preset entry's group is the text before it and the entry the text after, as
        /// appMenu4490 and Command in COMMAND_IDENTIFIER.
        /// </summary>
        public const String ENTRY_FIELD_SEPARATOR = ".";

        /// <summary>
        /// The same text as KEYBOARD_PREF_DIRECTORY; one is a group name and the other a folder
        /// name.
        /// </summary>
        public const String OTHER_SHORTCUTS_GROUP_NAME = "Keyboard Shortcuts";

        // Preset groups that hold no menu command and are skipped.
        public const String KEYBOARD_OTHER_SHORTCUTS_GROUP_NAME = "OtherShortcuts";

        public const String KEYBOARD_NATIVE_GROUP_NAME = "NativeShortcuts";

        public const String KEYBOARD_KEY_STROKE_TEXT_GROUP = "KeyStrokeText";

        // Preset entries that are not offered as commands.
        public const String COMMAND_IDENTIFIER = "appMenu4490.Command";

        public const String EFFECT_IDENTIFIER = "appMenu4455.Effect";

        /// <summary>
        /// Includes the .txt extension, unlike the group names here.
        /// </summary>
        public const String DEFAULT_KEYBOARD_PRESET_NAME = "Default Shortcuts.txt";

        /// <summary>
        /// Embedded resource name in the dotted form of root namespace, folder and file.
        /// </summary>
        public const String DEFAULT_PREFERENCES_FILE = "AfterEffectsPlugin.Resources.DefaultKeyboardShortcuts.txt";

        public const String KEYBOARD_PREF_DIRECTORY = "Keyboard Shortcuts";

        public const String PREF_KEY_TRANSLATION_GROUP = "Translation";

        public const String PREF_KEY_PRES_SET_REF_FILE = "KeyboardPresetFile";
    }

    public static class AAEConstants
    {
        /// <summary>
        /// Embedded resource name; it ends in .embedded, not .txt like the other text resources.
        /// </summary>
        public const String AfterEffectsNameMap = "AfterEffectsPlugin.Resources.AfterEffectsNameMap.embedded";
    }

    public static class AefxServiceConstants
    {
        /// <summary>
        /// The tests pick the settings folder by a file named with a prefix, a dot, this value and
        /// .UDPInfo.json, that is &lt;prefix&gt;.&lt;this value&gt;.UDPInfo.json.
        /// </summary>
        public const String PLUGIN_NAME = "ZalbevanAeService";
    }

    public static class AfterEffectsUtils
    {
        public static class AdobeLanguageIdentifiers
        {
            /// <summary>
            /// Underscore form en_US, not the hyphen form en-US used in .NET culture names.
            /// </summary>
            public const String En = "en_US";
        }
    }

    // Separators of the command dictionary.
    public static class DictionarySeparators
    {
        /// <summary>
        /// A tab character.
        /// </summary>
        public const Char INDENT_SEPARATOR = '\t';
    }
}
