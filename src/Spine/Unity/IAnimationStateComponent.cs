/*
 * Lets a component expose an AnimationState through a read-only property.
 */
namespace Spine.Unity
{
    public interface IAnimationStateComponent
    {
        AnimationState AnimationState { get; }
    }
}
