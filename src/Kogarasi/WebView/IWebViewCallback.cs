/*
 * Web view page-load callbacks for start, finish and failure, each given the URL.
 */
using UnityEngine;

namespace Kogarasi.WebView
{
    public interface IWebViewCallback
    {
        void onLoadStart(string url);
        void onLoadFinish(string url);
        void onLoadFail(string url);
    };
};
