/*
 * Lets a component expose its SkeletonDataAsset and its Skeleton.
 */
namespace Spine.Unity
{
    public interface ISkeletonComponent
    {
        SkeletonDataAsset SkeletonDataAsset { get; }
        Skeleton Skeleton { get; }
    }
}
