// Stand-in for the Spine runtime's types that the game's Spine interfaces name. Nothing calls a
// member of them, so they are empty.
namespace Spine
{
    public class AtlasPage { }
    public class Skeleton { }
    public class ExposedList<T> { }
    public class Event { }
    public class AnimationState { }
}

namespace Spine.Unity
{
    public class SkeletonDataAsset { }
}
