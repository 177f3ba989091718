/*
 * Gives a transition screen one transparency value that drives its image and its loading indicator
 * together. Awake starts the image fully transparent and the object inactive, and builds the
 * indicator once from its prefab.
 */
using UnityEngine;

namespace pellaNo.UI
{
    public class gtTransitionObject : gtUIObject
    {
        private CanvasGroup loadingIndicator;
        public gtImage image;
        public gtCanvas canvas;
        public CanvasGroup loadingIndicatorPrefab;

        public gtTransitionObject() { }

        public override float Alpha
        {
            // The image is the source when present; the indicator is read only when there is no
            // image, and the base value only when neither exists.
            get
            {
                if (image)
                    return image.Alpha;
                else if (loadingIndicator)
                    return loadingIndicator.alpha;

                return base.Alpha;
            }
            set
            {
                // Both receive the same value so they fade together; the base alpha is never
                // written here.
                if (image != null)
                    image.Alpha = value;

                if (loadingIndicator != null)
                    loadingIndicator.alpha = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            if (image)
            {
                image.Alpha = 0f;
                gameObject.SetActive(false);
            }

            // The null check builds the indicator at most once. Scale and position are reset after
            // parenting because SetParent keeps the world transform by default.
            if (loadingIndicator == null && loadingIndicatorPrefab != null)
            {
                loadingIndicator = Instantiate(loadingIndicatorPrefab);

                if (image)
                {
                    loadingIndicator.transform.SetParent(image.transform);
                }

                loadingIndicator.transform.localScale = Vector3.one;
                loadingIndicator.transform.localPosition = Vector3.zero;
            }
        }
    }
}
