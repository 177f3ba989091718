/*
 * Adapts a particle system to 2x assets once, at Start. When gtScreen.Use2xAssets is true it
 * doubles start speed, start size and the renderer's maximum particle size. It also doubles the
 * local scale unless a parent gtCanvas allows screen scaling, and it swaps in the 2x sprite's
 * texture if one is assigned.
 */
using UnityEngine;

namespace pellaNo.Rendering
{
    [RequireComponent( typeof( ParticleSystem ) )]
    [RequireComponent( typeof( ParticleSystemRenderer ) )]
    public class gtParticleSystem : MonoBehaviour
    {
        ParticleSystem particleSystem;
        ParticleSystemRenderer particleSystemRenderer;

        [SerializeField] 
        Sprite sprite2x;

        /// <summary>
        /// Caches both components, which RequireComponent guarantees exist. Awake runs before
        /// Start, which uses them.
        /// </summary>
        void Awake()
        {
            particleSystem = GetComponent<ParticleSystem>();
            particleSystemRenderer = GetComponent<ParticleSystemRenderer>();
        }

        void Start()
        {
            if( gtScreen.Use2xAssets() )
            {
                pellaNo.UI.gtCanvas parentCanvas = pellaNo.Manager.gtUIManager.GetParentCanvas( this.transform );
                // With no parent canvas, or one that does not allow screen scaling, the object is
                // scaled here instead.
                if( !parentCanvas || !parentCanvas.allowScreenScaling )
                {
                    Vector3 localScale = particleSystem.gameObject.transform.localScale;
                    particleSystem.gameObject.transform.localScale = localScale * 2.0f;
                }
                particleSystem.startSpeed *= 2.0f;
                particleSystem.startSize *= 2.0f;
                particleSystemRenderer.maxParticleSize *= 2.0f;
                 
                // shouldn't need this as the particle prefabs also have flash animations
                // which when loaded, should automatically apply the scaled sprite
                if( sprite2x )
                {
                    // In Unity, reading renderer.material gives this renderer its own material
                    // instance, so the texture swap leaves the shared material unchanged.
                    particleSystemRenderer.material.mainTexture = sprite2x.texture;
                }
            }
        }
    }
}
