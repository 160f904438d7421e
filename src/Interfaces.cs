/*
 * Declares the contracts between the plug-in's parts: a listener that raises events when a client
 * connects and for each message it receives, a manager for the port file, a dictionary of command
 * names, managers that build shortcut and menu command lists from that dictionary, and the link
 * that sends messages to After Effects.
 */
namespace Zalbevan.AfterEffectsPlugin
{
    using System;

    public interface IConfigurationManager
    {
        /// <summary>
        /// Write-only: implementations take the port but offer no getter.
        /// </summary>
        Int32 ServerPort { set; }

        void Init(String pluginDataDirectoryPath);

        void DeleteServerPortFile();
    }

    public interface IListener
    {
        event EventHandler<EventArgs> ClientConnected;

        event EventHandler<MessageEventArgs> EventReceived;

        void StartListening();

        void StopListening();
    }

    public interface IDictionaryFile
    {
        void Load(String appDirectory, String language);

        String GetDisplayName(String commandId);

        String GetGroupName(String commandId);

        void ReadLines(Func<String, String, Boolean> lineAction);
    }

    public interface IShortcutCommandManager
    {
        PluginActionParameter[] ShortcutCommands { get; }

        void Load(IDictionaryFile dictionaryFile);

        Boolean TryGetKeyboardShortcut(String shortcutName, out KeyboardShortcut keyboardShortcut);
    }

    public interface IMenuCommandManager
    {
        PluginActionParameter[] MenuCommands { get; }

        void Load(IDictionaryFile dictionaryFile);
    }

    public interface IPluginCommunication
    {
        event EventHandler Connected;

        event EventHandler Disconnected;

        void Init(String communicationFilePath);

        void Connect();

        void Disconnect();

        void Send(String message);

        /// <summary>
        /// In PluginCommunication, an empty string means no reply came within timeoutMs.
        /// </summary>
        String SendAndReceive(String message, Int32 timeoutMs);
    }

    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(String message) => this.Message = message;

        public String Message { get; }
    }
}
