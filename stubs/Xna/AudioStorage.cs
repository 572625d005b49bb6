// Placeholders for XNA Framework 1.0's Audio and Storage namespaces: the game names them in its
// using lines and calls nothing in them.
namespace Microsoft.Xna.Framework.Audio
{
    public class AudioEngine
    {
    }
}

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
    }
}
