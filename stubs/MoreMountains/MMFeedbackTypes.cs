// Stand-in for the Feel library's feedback entries (MMF_Feedback and the MMF_* types the game
// names). Plain serializable classes with public fields: they only store what is set.
using System;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMF_Feedback
    {
        public int Channel;

        public virtual float FeedbackDuration { get; set; }
    }

    [Serializable]
    public class MMF_Image : MMF_Feedback
    {
        public Color InstantColor;
    }

    [Serializable]
    public class MMF_ImageAlpha : MMF_Feedback
    {
        public float Duration;

        public override float FeedbackDuration
        {
            get => Duration;
            set => Duration = value;
        }
    }

    [Serializable]
    public class MMF_TMPCountTo : MMF_Feedback
    {
        public float CountTo;
    }

    [Serializable]
    public class MMF_Flicker : MMF_Feedback
    {
        public float FlickerDuration;
    }

    [Serializable]
    public class MMF_Light : MMF_Feedback
    {
        public Light BoundLight;
        public float RemapIntensityOne;
        public float RemapShadowStrengthOne;
    }

    // Holds the sequence for PauseDuration seconds: a player holding one completes that much later (MMF_Player).
    [Serializable]
    public class MMF_Pause : MMF_Feedback
    {
        public float PauseDuration = 1f;

        public override float FeedbackDuration
        {
            get => PauseDuration;
            set => PauseDuration = value;
        }
    }

    [Serializable]
    public class MMF_Scale : MMF_Feedback
    {
        public float AnimateScaleDuration;
        public float RemapCurveZero;
        public float RemapCurveOne;
    }
}

namespace MoreMountains.FeedbacksForThirdParty
{
    [Serializable]
    public class MMF_LensDistortion_URP : MoreMountains.Feedbacks.MMF_Feedback
    {
    }
}
