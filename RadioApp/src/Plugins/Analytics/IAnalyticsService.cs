/*
 * Declares the analytics contract the app reports through. TraceLevel values rise with severity
 * from 0 to 4, so levels can be compared numerically. Request sends request timings and non-fatal
 * exceptions through SendTiming and SendException.
 */
using System;
using System.Runtime.Serialization;

namespace Radio.App.Plugins.Analytics
{
    [DataContract]
    public enum TraceLevel
    {
        [EnumMember]
        Verbose = 0,
        [EnumMember]
        Information = 1,
        [EnumMember]
        Warning = 2,
        [EnumMember]
        Error = 3,
        [EnumMember]
        Critical = 4,
    }

    public interface IAnalyticsService
    {
        void SendTrace(string text, TraceLevel level);
        void SendEvent(string category, string action, string label, int value = 0);
        void SendException(string method, System.Exception ex, bool isFatal = false, params string[] tags);
        void SendSocial(string network, string action, string target);
        void SendTiming(TimeSpan time, string category, string variable, string label);        
        void SendView(string screenName);
        void SetCustomDimension(int index, string value);
        void SetCustomMetric(int index, int value);
        void SetEndSession(bool value);
        void SetStartSession(bool value);
    }
}
