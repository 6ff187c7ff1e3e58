/*
 * Base for weak-light effect modules: it holds the bullet, container and indicator given through
 * its setters. Its two virtual methods do nothing, with PlayFirstEffect returning 0, unless a
 * subclass overrides them.
 */
using UnityEngine;
using DG.Tweening;

namespace SelveRa.EvbeLia
{
    public class WeaklightEffectsModule : MonoBehaviour
    {
        public LightBullet Child { get; private set; }
        public LightContainerElement ContainerElement { get; private set; }
        public virtual void PerformEffect(LightBullet bullet, float switchTime, Sequence tweenSequence)
        {

        }
        public SpriteRenderer Indicator { get; private set; }
        public void SetChild(LightBullet bullet)
        {
            Child = bullet;
        }
        public void SetContainer(LightContainerElement container)
        {
            ContainerElement = container;
        }
        public void SetIndicator(SpriteRenderer indicator)
        {
            Indicator = indicator;
        }
        public virtual float PlayFirstEffect(Tween tweenSwitchOn)
        {
            return 0f;
        }
    }
}
