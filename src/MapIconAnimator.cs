/*
 * Fades a set of vertex-coloured objects in or out over animationTime by changing only their
 * alpha, then invokes the matching completion callback if one is set. AnimateIn and AnimateOut
 * stop any running fade before starting, so a new call cuts the previous one short and restarts
 * from alpha 0 or 1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using DrasaNia;

public class MapIconAnimator : GameBehaviour
{
    public float animationTime;
    public List<SetVertexColors> objectsToAnimate;
    public Renderer mainIconRenderer;

    public Action OnAnimationOutDone { get; set; }
    public Action OnAnimationInDone { get; set; }

    public void AnimateOut()
    {
        // Unity cannot start a coroutine on an inactive object, so the call does nothing when this
        // object or a parent is inactive. A fade still running is stopped first.
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(AnimateOutRoutine());
        }
    }

    public void AnimateIn()
    {
        if (gameObject.activeInHierarchy)
        {
            StopAllCoroutines();
            StartCoroutine(AnimateInRoutine());
        }
    }

    IEnumerator AnimateInRoutine()
    {
        float time = 0f;
        while (time < animationTime)
        {
            // For example, an animationTime of 0.5 at time 0.25 gives an alpha of 0.5. If
            // animationTime is zero or less, the loop is skipped and alpha is set to 1 at once.
            float fraction = time / animationTime;
            SetVertexColors(fraction);
            time += Time.deltaTime;
            yield return null;
        }
        // The final value is set explicitly, because the last step inside the loop stays below 1.
        SetVertexColors(1.0f);
        if (OnAnimationInDone != null)
        {
            OnAnimationInDone();
        }
    }

    void SetVertexColors(float fraction)
    {
        foreach (var vertexColor in objectsToAnimate)
        {
            // The colour channels are kept and only alpha is replaced; UpdateColors then applies
            // it.
            var c = vertexColor.color;
            vertexColor.color = new Color(c.r, c.g, c.b, fraction);
            vertexColor.UpdateColors();
        }
    }

    IEnumerator AnimateOutRoutine()
    {
        float time = 0f;
        while (time < animationTime)
        {
            float fraction = time / animationTime;
            SetVertexColors(1.0f - fraction);
            time += Time.deltaTime;
            yield return null;
        }

        SetVertexColors(0.0f);
        if (OnAnimationOutDone != null)
        {
            OnAnimationOutDone();
        }
    }
}
