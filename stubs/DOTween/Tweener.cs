// Stands in for DOTween's Tweener (DG.Tweening): a tween that moves one value from a start value
// (read from its getter when it starts, after its delay) to an end value.
namespace DG.Tweening
{
    public abstract class Tweener : Tween
    {
        internal Tweener()
        {
        }

        /// <summary>Sets new start and end values (and duration when above 0) and goes back to the
        /// start, still playing.</summary>
        public abstract Tweener ChangeValues(object newStartValue, object newEndValue, float newDuration = -1f);

        /// <summary>Sets a new end value (and duration when above 0), optionally taking the current
        /// value as the new start, and goes back to the start, still playing.</summary>
        public abstract Tweener ChangeEndValue(object newEndValue, float newDuration = -1f, bool snapStartValue = false);
    }
}
