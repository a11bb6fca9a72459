/*
 * Video enums for motion direction, rotation in clockwise quarter turns numbered zero to three,
 * and text justification.
 */
namespace Torrino.Shared.Video
{

    public enum MotionDirection
    {
        None = 0,
        Left,
        Right,
        Top,
        Bottom
    }

    public enum Orientation
    {
        Default = 0,
        Clockwise90 = 1,
        Clockwise180 = 2,
        Clockwise270 = 3
    }

    public enum JustifyText
    {
        Centre = 0,
        Left,
        Right
    }

}
