// Stands in for DOTween's enums (DG.Tweening): the ease curves, loop kinds, path kinds/modes, rotate
// mode and log behaviour that the game names.
namespace DG.Tweening
{
    public enum Ease
    {
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        OutQuart,
        InOutQuart,
        InExpo,
        OutElastic,
        InBack,
        OutBack,
        InOutBack
    }

    /// <summary>How a looping tween starts its next loop: again from the start, or back and forth.</summary>
    public enum LoopType
    {
        Restart,
        Yoyo
    }

    /// <summary>Curve through a path's points.</summary>
    public enum PathType
    {
        CatmullRom
    }

    /// <summary>How a path tween would orient its target (orientation is not tweened here).</summary>
    public enum PathMode
    {
        TopDown2D
    }

    /// <summary>Rotation tweened on the Euler angles as given, beyond 360 degrees.</summary>
    public enum RotateMode
    {
        FastBeyond360
    }

    public enum LogBehaviour
    {
        Verbose
    }
}
