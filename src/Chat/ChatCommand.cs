
/*
 * Base chat command: a line starting with a non-null Header is passed whole to ProcessCommand and
 * counts as handled; the base Header is null, so it matches nothing.
 */
#pragma warning disable 1591

namespace Chat
{
    public class ChatCommand : IChatCommand
    {
        public virtual string Header
        {
            get
            {
                return null;
            }
        }

        public virtual bool TryIfCommand(string chatItem)
        {
            var header = Header;
            // Text after the header still matches, so the header plus arguments reaches
            // ProcessCommand unchanged.
            if (header != null && chatItem.StartsWith(header))
            {
                ProcessCommand(chatItem);
                return true;
            }
            return false;
        }

        public virtual void ProcessCommand(string chatItem)
        {
            
        }
    }
}
