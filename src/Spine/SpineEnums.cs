/*
 * Spine enumerations: attachment kinds, blend modes, position, rotate and spacing modes, and
 * texture wrap. Values are implicit, counting from 0 in the declared order.
 */
namespace Spine
{
    public enum AttachmentType
    {
        Region,
        Boundingbox,
        Mesh,
        Linkedmesh,
        Path
    }

    public enum BlendMode
    {
        normal,
        additive,
        multiply,
        screen
    }

    public enum PositionMode
    {
        Fixed,
        Percent
    }

    public enum RotateMode
    {
        Tangent,
        Chain,
        ChainScale
    }

    public enum SpacingMode
    {
        Length,
        Fixed,
        Percent
    }

    public enum TextureWrap
    {
        MirroredRepeat,
        ClampToEdge,
        Repeat
    }
}
