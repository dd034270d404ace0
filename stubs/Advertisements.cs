// Stand-in for the Unity Ads service (UnityEngine.Advertisements): a rewarded video is always
// ready; Show prints that it was shown and reports Finished to the callback, or the result that a
// test set with nextResult for the next show.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>Tests: the result the next Show reports; it goes back to Finished after it.</summary>
        internal static ShowResult nextResult = ShowResult.Finished;

        public static bool IsReady(string placementId) { return true; }

        public static void Show(string placementId, ShowOptions options)
        {
            var result = nextResult;
            nextResult = ShowResult.Finished;
            Console.WriteLine("Ads: video " + placementId + " shown, " + result);
            if (options != null && options.resultCallback != null) options.resultCallback(result);
        }
    }
}
