/*
 * Slides this button horizontally between the from and to transforms and drives the chat panel as
 * it moves. Clicks and drag ends flip the Open/Closed state and start a slide coroutine. Opening
 * by click, or starting a drag while closed, first resets the chat controller to the player's
 * faction and its national tab. The state starts Closed, with the button at from.
 */
using System.Collections;
using DrasaNia;
using Gamelogic;
using UnityEngine;

public class DragButton : GameBehaviour
{
    public float speed;
    public Transform to;
    public Transform from;
    public Sprite closeSprite;
    public Sprite openSprite;
    public ChatAreaController chatController;
    
    /// <summary>
    /// Open means the button rests at to and shows closeSprite; Closed means it rests at from and
    /// shows openSprite.
    /// </summary>
    private State state;
    private IEnumerator slideRoutine;

    public enum State
    {
        Open,
        Closed
    }

    public void Start()
    {
        transform.position = from.position;
        state = State.Closed;
    }

    public void OnDragStart()
    {
        if (state == State.Closed)
        {
            ResetChat();
        }
    }

    private void ResetChat()
    {
        chatController.Reset(GameManager.PlayerData.Faction.FactionIcon(), GameManager.PlayerData.Faction.ToString());
        chatController.ShowNational();
    }

    /// <summary>
    /// The state flips only here at the drag end, so the reset in OnDragStart ran while the state
    /// was still Closed.
    /// </summary>
    public void OnDragEnd()
    {
        ToggleState();
        Animate();
    }

    public void OnClick()
    {
        ToggleState();
        if (state == State.Open)
        {
            ResetChat();
        }
        Animate();
    }

    public void Animate()
    {
        IEnumerator animationCoroutine;

        if (state == State.Open)
        {
            animationCoroutine = AnimateLeft();
        }
        else
        {
            animationCoroutine = AnimateRight();
        }

        // A slide still running is stopped, so quick repeated toggles never run both slides at once.
        if (slideRoutine != null)
        {
            StopCoroutine(slideRoutine);
        }
        slideRoutine = animationCoroutine;
        StartCoroutine(animationCoroutine);
    }

    /// <summary>
    /// Moves left each frame by speed times frame time until x reaches to, then snaps there
    /// exactly; to must lie left of from and speed must be positive, or the loop does not end. The
    /// wait comes before the move, so the first step lands one frame after the start.
    /// </summary>
    public IEnumerator AnimateLeft()
    {
        while (transform.position.x > to.position.x)
        {
            yield return null;
            transform.TranslateX(-speed * Time.deltaTime);
        }

        transform.position = to.position;
        GetComponent<UI2DSprite>().sprite2D = closeSprite;
    }

    public IEnumerator AnimateRight()
    {
        while (transform.position.x < from.position.x)
        {
            yield return null;
            transform.TranslateX(speed * Time.deltaTime);
        }

        transform.position = from.position;
        GetComponent<UI2DSprite>().sprite2D = openSprite;
    }

    private void ToggleState()
    {
        state = state == State.Open ? State.Closed : State.Open;
    }
}
