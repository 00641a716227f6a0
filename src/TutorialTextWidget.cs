/*
 * Shows one tutorial message at a time through a Hidden/Visible/FadeOut state machine that
 * advances only in Update. RequestText and RequestClear only leave requests in fields. Update
 * reads those requests, picks a transition into _nextState, and carries it out at the start of the
 * next Update by playing the MMF feedback forward (fade in) or backward (fade out). OnFadeComplete
 * sets a flag that lets FadeOut end at Hidden.
 */
using MoreMountains.Feedbacks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TutorialTextWidget : MonoBehaviour
{
  enum State
  {
    Hidden,
    Visible,
    FadeOut,
  }

  public WorldHalf worldHalf;
  public Image background;
  public Image pulsingBorder;

  private RectTransform _rect;
  private TextMeshProUGUI _tmp;
  private MMF_Player _mmfPlayer;
  private MMF_Player _pulseFeedback;
  private State _state;
  private State? _nextState;

  /// <summary>
  /// Incremented by every RequestText. Only a RequestClear carrying the latest value takes effect,
  /// so a clear from an earlier requester cannot remove newer text.
  /// </summary>
  private long _currentClearToken;

  // requests on the next update frame
  private string _textRequested;
  private long? _clearRequested;
  private bool _fadeCompleted;

  private void Awake()
  {
    _rect = GetComponent<RectTransform>();
    _tmp = GetComponentInChildren<TextMeshProUGUI>();
    _mmfPlayer = GetComponent<MMF_Player>();
    _pulseFeedback = pulsingBorder.GetComponent<MMF_Player>();

    Color c = background.color;
    c.a = 0;
    background.color = c;
    // Background, text and border start fully transparent, so nothing shows until the first
    // fade-in.
    _tmp.alpha = 0;
    c = pulsingBorder.color;
    c.a = 0;
    pulsingBorder.color = c;
  }

  private void Update()
  {
    Vector2 anchoredPosition = _rect.anchoredPosition;
    // A UI width of 1920 gives x = 480, placing the widget at -480 on the left half or +480 on the
    // right.
    float x = 0.25f * GameUI.Get().GetDimensions().x;
    anchoredPosition.x = worldHalf == WorldHalf.Left ? -x : x;
    _rect.anchoredPosition = anchoredPosition;

    pulsingBorder.rectTransform.sizeDelta = background.rectTransform.sizeDelta;

    // Transitions chosen in the previous Update are applied here.
    if (_nextState != null)
    {
      _state = _nextState.Value;
      _nextState = null;
      switch (_state)
      {
        case State.Hidden:
          break;
        case State.Visible:
          _mmfPlayer.Direction = MMFeedbacks.Directions.TopToBottom;
          // If the feedback is already playing, only its direction is changed; it is not
          // restarted.
          if (!_mmfPlayer.IsPlaying)
          {
            _mmfPlayer.PlayFeedbacks();
          }
          break;
        case State.FadeOut:
          _mmfPlayer.Direction = MMFeedbacks.Directions.BottomToTop;
          if (!_mmfPlayer.IsPlaying)
          {
            _pulseFeedback.StopFeedbacks();
            _mmfPlayer.PlayFeedbacks();
          }
          break;
        default:
          throw Util.InvalidEnumValue(_state);
      }
    }

    switch (_state)
    {
      case State.Hidden:
        if (_textRequested != null)
        {
          _tmp.text = _textRequested;
          _textRequested = null;
          _nextState = State.Visible;
        }
        break;
      case State.Visible:
        if (_clearRequested == _currentClearToken)
        {
          _nextState = State.FadeOut;
        }
        else if (_textRequested != null)
        {
          if (_textRequested != _tmp.text)
          {
            // The new text stays in _textRequested. Once the fade reaches Hidden, the Hidden case
            // installs it and fades back in.
            _nextState = State.FadeOut;
          }
          else
          {
            // _textRequested is the same as our current text.  Don't flicker by
            // fading out and then re-fading in the same text.
            _textRequested = null;
          }
        }
        break;
      case State.FadeOut:
        // Re-requesting the text that is fading out cancels the fade and returns to Visible.
        if (_textRequested == _tmp.text)
        {
          _nextState = State.Visible;
          _textRequested = null;
        }
        else if (_fadeCompleted)
        {
          _nextState = State.Hidden;
        }
        break;
      default:
        throw Util.InvalidEnumValue(_state);
    }

    // Both flags last for a single Update; anything not acted on in this pass is dropped.
    _fadeCompleted = false;
    _clearRequested = null;
  }

  public long RequestText(string text)
  {
    _currentClearToken++;
    _textRequested = text;
    _clearRequested = null;
    return _currentClearToken;
  }

  public void RequestClear(long token)
  {
    if (_currentClearToken != token)
    {
      return;
    }
    _textRequested = null;
    _clearRequested = token;
  }

  public void OnFadeComplete()
  {
    _fadeCompleted = true;
    // The pulsing border starts only when a fade-in, not a fade-out, has finished.
    if (_state == State.Visible)
    {
      _pulseFeedback.PlayFeedbacks();
    }
  }
}
