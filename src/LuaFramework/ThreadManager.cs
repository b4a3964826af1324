/*
 * Downloads a file over HTTP on a background thread while a coroutine polls it once a frame, so
 * the progress and completion callbacks run on whatever thread steps the coroutine. The worker
 * publishes progress and isDone through volatile fields of ThreadDownloadFile, sets error on
 * failure, and deletes a partly written file. The coroutine reads isDone before progress, so the
 * last progress value written before completion is always reported before it stops.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading;

namespace LuaFramework
{
    public delegate void MessageFunc(params object[] args);

    /// <summary>
    /// One download on a worker thread: error is null on success.
    /// </summary>
    public class ThreadDownloadFile
    {
        public string url;
        public string path;
        public string error;
        internal volatile int progress;
        internal volatile bool isDone;

        internal void Run()
        {
            try
            {
                using (var client = new HttpClient())
                using (var response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result)
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        error = (int)response.StatusCode + " " + response.ReasonPhrase;
                        return;
                    }
                    // Without a Content-Length header total is -1, so progress stays 0 during the
                    // copy and jumps to 100 at the end.
                    long total = response.Content.Headers.ContentLength ?? -1;
                    Util.CreateDirectory(path);
                    using (var input = response.Content.ReadAsStream())
                    using (var output = File.Create(path))
                    {
                        var buffer = new byte[16384];
                        long done = 0;
                        int n;
                        while ((n = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, n);
                            done += n;
                            // Multiplying in long before dividing keeps small fractions and large
                            // files exact, e.g. 8192 of 32768 bytes gives 819200 / 32768 = 25.
                            if (total > 0) progress = (int)(done * 100 / total);
                        }
                    }
                    progress = 100;
                }
            }
            catch (Exception e)
            {
                // The blocking .Result wraps failures in an AggregateException; GetBaseException
                // reaches the underlying HTTP or IO error message.
                error = e.GetBaseException().Message;
                // A non-success status returns before any file is created, so only exceptions
                // during the request or copy reach this cleanup.
                Util.RemoveFile(path);
            }
            finally
            {
                // Set last, so error and progress are already written when the coroutine sees the
                // download as done.
                isDone = true;
            }
        }
    }

    public static class ThreadManager
    {
        /// <summary>
        /// Downloads url to path on a worker thread; a coroutine yields on it until done. onProgress
        /// gets the percent, onComplete the ThreadDownloadFile, both on the main thread.
        /// </summary>
        public static IEnumerator DownloadFile(string url, string path, MessageFunc onComplete, MessageFunc onProgress)
        {
            var file = new ThreadDownloadFile { url = url, path = path };
            new Thread(file.Run) { IsBackground = true }.Start();
            // Starting below any real percent makes the first poll report, even when progress is
            // still 0.
            int reported = -1;
            while (true)
            {
                bool done = file.isDone;
                int progress = file.progress;
                if (onProgress != null && progress != reported)
                {
                    reported = progress;
                    onProgress(progress);
                }
                if (done) break;
                yield return null;
            }
            if (file.error != null) Util.LogError("DownloadFile " + url + " failed: " + file.error);
            // The callback receives the ThreadDownloadFile itself, so the caller checks its error
            // field to tell success from failure.
            if (onComplete != null) onComplete(file);
        }
    }
}
