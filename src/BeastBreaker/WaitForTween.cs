using DG.Tweening;
using UnityAsync;
namespace BeastBreaker
{
    /// <summary>
    /// Custom yield instruction that waits until a tween is finished.
    /// </summary>
    public readonly struct WaitForTween : IAwaitInstruction
    {
        private readonly Tween tween;
        /// <summary>
        /// A null or killed tween counts as done, so awaiting never hangs on a destroyed tween.
        /// </summary>
        public bool IsCompleted() => tween == null || !tween.active || tween.IsComplete();

        public WaitForTween(Tween tween)
        {
            this.tween = tween;
        }
    }
}
