using System.Threading.Tasks;
using DG.Tweening;
using UnityAsync;
using UnityEngine;

namespace BeastBreaker
{
    /// <summary>
    /// The overlay shown while scenes change. Open and Close fade its CanvasGroup in and out; the
    /// loading sprite fades the same way on its own CanvasGroup.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class LoadingOverlayView : MonoBehaviour
    {
        [SerializeField]
        private CanvasGroup loadingSprite;

        [SerializeField]
        private float fadeDuration = 0.25f;

        public bool isOpen { get; private set; }
        public bool isClosed { get; private set; } = true;
        public bool isClosing { get; private set; }

        private Tween fade;

        public async Task Open()
        {
            isClosed = false;
            isClosing = false;
            var tween = Fade(1f);
            await new WaitForTween(tween);
            if (tween == fade)
                isOpen = true;
        }

        public async Task Close()
        {
            isOpen = false;
            isClosing = true;
            var tween = Fade(0f);
            await new WaitForTween(tween);
            if (tween != fade)
                return;
            isClosing = false;
            isClosed = true;
        }

        /// <summary>
        /// A fade that starts while another still runs replaces it, so only the latest one sets
        /// the states when it finishes.
        /// </summary>
        private Tween Fade(float endValue)
        {
            fade?.Kill();
            return fade = GetComponent<CanvasGroup>().DOFade(endValue, fadeDuration);
        }

        public async Task ShowLoadingSprite()
        {
            await new WaitForTween(loadingSprite.DOFade(1f, fadeDuration));
        }

        public async Task HideLoadingSprite()
        {
            await new WaitForTween(loadingSprite.DOFade(0f, fadeDuration));
        }
    }
}
