// Stand-in for the Feel library's players (MoreMountains.Feedbacks): MMFeedbacks, MMF_Player,
// MMFeedbacksEvents (per-player UnityEvents) and the static MMFeedbacksEvent channel.
// Playing completes at once: PlayFeedbacks raises Play, then Complete, inside the call (IsPlaying is
// true only in between; a player holding MMF_Pause entries completes after their summed durations, on
// scaled time), both as the player's Events.OnPlay/OnComplete and on the static
// MMFeedbacksEvent channel (always; the real library sends the static ones only when enabled).
// A player that is not active and enabled does not play. No feedback has any visual effect.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }

    public struct MMFeedbacksEvent
    {
        public enum EventTypes { Play, Complete }

        public delegate void Delegate(MMFeedbacks source, EventTypes type);

        private static readonly List<Delegate> listeners = new List<Delegate>();

        static MMFeedbacksEvent()
        {
            Engine.Resetting += () => listeners.Clear();
        }

        public static void Register(Delegate callback) => listeners.Add(callback);

        public static void Unregister(Delegate callback) => listeners.Remove(callback);

        public static void Trigger(MMFeedbacks source, EventTypes type)
        {
            foreach (var listener in listeners.ToArray())
            {
                listener(source, type);
            }
        }
    }

    public class MMFeedbacks : MonoBehaviour
    {
        public enum Directions { TopToBottom, BottomToTop }

        public Directions Direction = Directions.TopToBottom;
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        public bool IsPlaying { get; protected set; }
        public bool SkippingToTheEnd { get; protected set; }

        public virtual void Initialization()
        {
        }

        public virtual void PlayFeedbacks()
        {
            if (!isActiveAndEnabled)
            {
                return;
            }
            IsPlaying = true;
            Events.OnPlay.Invoke();
            MMFeedbacksEvent.Trigger(this, MMFeedbacksEvent.EventTypes.Play);
            float pause = PauseDuration();
            if (pause > 0)
            {
                StartCoroutine(CompleteAfter(pause));
                return;
            }
            Complete();
        }

        protected virtual float PauseDuration() => 0f;

        System.Collections.IEnumerator CompleteAfter(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (IsPlaying) Complete();
        }

        public virtual void StopFeedbacks()
        {
            IsPlaying = false;
        }

        /// <summary>Jumps to the end state: raises Complete with SkippingToTheEnd true meanwhile.</summary>
        public virtual void SkipToTheEnd()
        {
            SkippingToTheEnd = true;
            Complete();
            SkippingToTheEnd = false;
        }

        protected void Complete()
        {
            IsPlaying = false;
            Events.OnComplete.Invoke();
            MMFeedbacksEvent.Trigger(this, MMFeedbacksEvent.EventTypes.Complete);
        }
    }

    public class MMF_Player : MMFeedbacks
    {
        // Public so prefab JSON can fill it (element types are the MMF_* classes).
        public List<MMF_Feedback> FeedbacksList = new List<MMF_Feedback>();

        protected override float PauseDuration()
        {
            float total = 0f;
            foreach (var pause in GetFeedbacksOfType<MMF_Pause>()) total += pause.PauseDuration;
            return total;
        }

        /// <summary>The first held feedback of type T, or null.</summary>
        public T GetFeedbackOfType<T>() where T : MMF_Feedback
        {
            foreach (var feedback in FeedbacksList)
            {
                if (feedback is T match)
                {
                    return match;
                }
            }
            return null;
        }

        /// <summary>The held feedbacks of type T, in list order.</summary>
        public List<T> GetFeedbacksOfType<T>() where T : MMF_Feedback
        {
            var result = new List<T>();
            foreach (var feedback in FeedbacksList)
            {
                if (feedback is T match)
                {
                    result.Add(match);
                }
            }
            return result;
        }
    }
}
