// Stand-in for Prime31's Etcetera plug-in (EtceteraAndroid): logs the web page it would open.
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static void showCustomWebView(string url, bool disableTitle, bool disableBackButton) { Engine.Log("[EtceteraAndroid] web view: " + url); }
    }
}
