/*
 * Scrolls the credits text upward at a constant speed, chosen so the whole pass takes scrollTime
 * seconds. A second text block trails below it, and onDone fires once the main text has passed the
 * top of the background. StartRolling only queues the Rolling state; Update applies it on the next
 * frame and computes the speed once.
 */
using UnityEngine;
using UnityEngine.Events;

public class CreditsRoll : MonoBehaviour
{
    [Header("Scene properties")]
    [SerializeField] RectTransform canvas;
    [SerializeField] RectTransform bg;
    [SerializeField] UnityEvent onDone;

    [Header("Internal properties")]
    [SerializeField] RectTransform mainText;
    [SerializeField] RectTransform followerText;
    [SerializeField] float scrollTime = 90f;
    [SerializeField] float followerOffset = 300f;
    State _state;
    State? _nextState;
    float _scrollSpeed;

    void Update()
    {
        if (_nextState is {} nextState)
        {
            _state = nextState;
            _nextState = null;
            switch (_state)
            {
                case State.Rolling:
                    // The target is bg's canvas-space position raised by half bg's height. For
                    // example, target y 540, text y -1500 and height 3000 give 540 + 3000 + 10 +
                    // 1500 = 5050 units, which over 90 seconds is about 56.1 units per second.
                    var offBot = canvas.InverseTransformPoint(bg.position) + new Vector3(0, bg.rect.height * 0.5f);
                    var textBot = canvas.InverseTransformPoint(mainText.position).y;
                    var totalScroll = offBot.y + mainText.rect.height + 10f - textBot;
                    _scrollSpeed = totalScroll / scrollTime;
                    break;
                case State.Done:
                    onDone?.Invoke();
                    break;
            }
        }
        if (_state == State.Rolling)
        {
            var offBot = canvas.InverseTransformPoint(bg.position) + new Vector3(0, bg.rect.height * 0.5f);
            var dst = mainText.anchoredPosition;
            dst.y += Time.deltaTime * _scrollSpeed;
            mainText.anchoredPosition = dst;
            // While the follower's raised point sits below the canvas origin, it is re-pinned each
            // frame under the main text, one text height plus followerOffset lower.
            if (canvas.InverseTransformPoint(followerText.position.AddY(followerText.rect.height * 0.5f)).y < 0f)
            {
                followerText.anchoredPosition = dst.AddY(-(mainText.rect.height + followerOffset));
            }
            if (canvas.InverseTransformPoint(mainText.position).y - mainText.rect.height > offBot.y)
            {
                _nextState = State.Done;
            }
        }
    }

    public void StartRolling()
    {
        // Calls after the first are ignored, so the roll cannot restart or run again after it
        // finishes.
        if (_state != State.Idle)
            return;
        _nextState = State.Rolling;
    }

    enum State
    {
        Idle,
        Rolling,
        Done,
    }
}
