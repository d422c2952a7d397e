/*
 * Declares small enums across several namespaces for cursor modes, layers, active areas, chat
 * senders, JSON node kinds and selection dimensions.
 */
namespace Welremex
{
    [System.Flags]
    public enum CursorState
    {
        None = 0,
        Locked = 1,
        Visible = 2,
        /// <summary>
        /// The combined names reuse the bits. VisibleLocked is Locked | Visible (3), HiddenLocked
        /// equals Locked, and HiddenUnlocked equals None, so these aliases compare equal to them.
        /// </summary>
        VisibleLocked = 3,
        HiddenLocked = 1,
        VisibleUnlocked = 2,
        HiddenUnlocked = 0
    }

    public enum LayerWelremex
    {
        VoxelColliderOnly = 11
    }
}

namespace Welremex.AI.Areas
{
    public enum ActiveAreas
    {
        None = 0,
        Jobs = 1
    }
}

namespace Welremex.Chatting
{
    public enum ChatSenderType : byte
    {
        Invalid = 0,
        Steam = 1,
        Local = 2,
        Server = 3
    }
}

namespace Welremex.JSON
{
    public enum NodeType
    {
        Invalid = 0,
        Object = 1,
        Array = 2,
        Value = 3
    }
}

namespace Welremex.Selecting
{
    public enum SelectionType : byte
    {
        Invalid = 0,
        TwoD = 1,
        ThreeD = 2
    }
}
