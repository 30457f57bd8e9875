// Stand-in for DOTween (DG.Tweening): DOFloat moves a material's float to its end value over the engine stand-in's frames.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static void DOFloat(this Material target, float endValue, int propertyID, float duration)
        {
            float from = target.GetFloat(propertyID), elapsed = 0;
            Engine.EachFrame(() =>
            {
                elapsed += Time.deltaTime;
                target.SetFloat(propertyID, from + (endValue - from) * Math.Min(elapsed / duration, 1));
                return elapsed >= duration;
            });
        }
    }
}
