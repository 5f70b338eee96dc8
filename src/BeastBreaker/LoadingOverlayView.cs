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

        public async Task Open()
        {
            isClosed = false;
            await new WaitForTween(GetComponent<CanvasGroup>().DOFade(1f, fadeDuration));
            isOpen = true;
        }

        public async Task Close()
        {
            isOpen = false;
            isClosing = true;
            await new WaitForTween(GetComponent<CanvasGroup>().DOFade(0f, fadeDuration));
            isClosing = false;
            isClosed = true;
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
