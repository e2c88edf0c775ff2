// Stand-in for Unity Ads, an ad service that is not rebuilt: an ad is always loaded, and showing
// one logs it and reports it watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool IsReady(string placementId)
        {
            return true;
        }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Debug.Log("Ads stand-in: showing ad '" + placementId + "'");
            Engine.Post(() => showOptions?.resultCallback?.Invoke(ShowResult.Finished));
        }
    }
}
