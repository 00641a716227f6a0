// Stand-in for Unity Gaming Services (Unity.Services.Core and Unity.Services.Analytics). It is a
// stand-in that sends nothing: InitializeAsync completes at once, CheckForRequiredConsents answers an
// empty list, and each CustomData event is recorded (name and a copy of its fields) in
// AnalyticsService.RecordedEvents for tests to read. Cleared on Engine.Resetting.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Analytics
{
    public interface IAnalyticsService
    {
        Task<List<string>> CheckForRequiredConsents();

        void CustomData(string eventName, IDictionary<string, object> eventParams);
    }

    /// <summary>One recorded analytics event.</summary>
    public class RecordedAnalyticsEvent
    {
        public string Name;
        public Dictionary<string, object> Fields;
    }

    public static class AnalyticsService
    {
        private static readonly StandInAnalyticsService instance = new StandInAnalyticsService();

        /// <summary>Test-facing: every CustomData call since the last reset, in order.</summary>
        public static readonly List<RecordedAnalyticsEvent> RecordedEvents = new List<RecordedAnalyticsEvent>();

        static AnalyticsService()
        {
            Engine.Resetting += () => RecordedEvents.Clear();
        }

        public static IAnalyticsService Instance => instance;

        private class StandInAnalyticsService : IAnalyticsService
        {
            public Task<List<string>> CheckForRequiredConsents() => Task.FromResult(new List<string>());

            public void CustomData(string eventName, IDictionary<string, object> eventParams)
            {
                RecordedEvents.Add(new RecordedAnalyticsEvent
                {
                    Name = eventName,
                    Fields = eventParams == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventParams),
                });
            }
        }
    }

    public class ConsentCheckException : Exception
    {
        public enum ConsentCheckExceptionReason { Unknown }

        public ConsentCheckExceptionReason Reason { get; }

        public ConsentCheckException(ConsentCheckExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }
    }
}
