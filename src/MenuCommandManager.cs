namespace Zalbevan.AfterEffectsPlugin
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Builds the menu commands from the command dictionary: one command per COMMAND line, named by
    /// its command id (the last column), with the dictionary's display and group names.
    /// </summary>
    public class MenuCommandManager : IMenuCommandManager
    {
        public PluginActionParameter[] MenuCommands { get; private set; } = new PluginActionParameter[0];

        public void Load(IDictionaryFile dictionaryFile)
        {
            var menuCommands = new List<PluginActionParameter>();
            dictionaryFile.ReadLines((line, displayName) =>
            {
                if (line.StartsWithNoCase("COMMAND"))
                {
                    var tokens = line.SplitCsv(DictionarySeparators.INDENT_SEPARATOR);
                    var commandId = tokens[tokens.Length - 1];
                    menuCommands.Add(new PluginActionParameter(commandId, dictionaryFile.GetDisplayName(commandId), dictionaryFile.GetGroupName(commandId)).ApplyBlacklistMap().ApplyRenameMap());
                }

                return true;
            });

            this.MenuCommands = menuCommands.ToArray();
            Tracer.Trace($"{this.MenuCommands.Length} menu commands");
        }
    }
}
