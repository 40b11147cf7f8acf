namespace ColoringLuna
{
    /// <summary>
    /// A settings row's in-slide (tween) and out-slide (reverseTween).
    /// </summary>
    public class TweenNode
    {
        public IXTween tween;
        public IXTween reverseTween;

        public TweenNode(IXTween tween, IXTween reverseTween)
        {
            this.tween = tween;
            this.reverseTween = reverseTween;
        }
    }
}
