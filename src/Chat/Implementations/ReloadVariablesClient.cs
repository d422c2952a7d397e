
/*
 * Chat command that reloads the general settings variables when a line starts with
 * "/reloadvariablesclient".
 */
namespace Chat.Implementations
{
	internal class ReloadVariablesClient : ChatCommand
	{
        public override string Header => "/reloadvariablesclient";

        public override void ProcessCommand(string chatItem)
	    {
	        General.Settings.VariablesHelper.ReloadVariables();
	    }
    }
}
