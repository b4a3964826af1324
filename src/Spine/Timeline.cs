/*
 * Applies animation to a skeleton between lastTime and time, collecting events, with an alpha
 * value.
 */
namespace Spine
{
    public interface Timeline
    {
        void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha);
    }
}
