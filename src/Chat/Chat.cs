/*
 * Keeps a static list of chat commands and offers each chat line to them in registration order,
 * stopping at the first that claims it; Initialize registers the client variable reload command.
 */
using System.Collections.Generic;
using ColonySurvival.Client;

namespace Chat
{
    public static class Chat
    {
        private static List<IChatCommand> registeredCommands = new List<IChatCommand>();

        public static void RegisterCommand(IChatCommand command)
        {
            registeredCommands.Add(command);
        }

        public static void Initialize()
        {
            RegisterCommand(new global::Chat.Implementations.ReloadVariablesClient());
        }

        public static bool TryIfCommand(string chatItem)
        {
            // Exactly "/cheats on" in single player records a Steam stat, and the line still goes
            // on to the registered commands.
            if (chatItem == "/cheats on" && ClientWrapper.GetManager() is NetworkSinglePlayer)
                SteamManager.StatsManager.SetStat("EnabledCheats", 1);
            foreach (IChatCommand command in registeredCommands)
            {
                if (command.TryIfCommand(chatItem))
                    return true;
            }
            return false;
        }
    }
}
