/*
 * Downloads textures by URL on a coroutine and caches them per URL. Concurrent requests for one
 * URL share a single WWW download, and a failed download is retried. The callback gets the cached
 * texture unless its request id was cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WebImageMgr : Mgr<WebImageMgr> {
  protected Dictionary<string, Texture2D> imageCache = new Dictionary<string, Texture2D>();
  protected Dictionary<string, WWW> requestCache = new Dictionary<string, WWW>();
  /// <summary>
  /// Once added, a request id stays cancelled; nothing here removes it.
  /// </summary>
  protected Dictionary<int, int> cancelledRequests = new Dictionary<int, int>();

  public virtual void GetTexture(string url, int requestId, Action<Texture2D> callback) {
    BootMgr.inst.StartCoroutine(JobGetTexture(url, requestId, callback));
  }

  public virtual void CancelTexture(int requestId) {
    cancelledRequests[requestId] = 1;
  }

  public virtual IEnumerator JobGetTexture(string url, object requestId, Action<Texture2D> callback) {
    if (!imageCache.ContainsKey(url)) {
      // The counter drops before each attempt and the loop stops once it falls below 0, so a
      // failing URL is tried three times.
      int retryTimes = 2;
      WWW request = null;
      while (true) {
        retryTimes--;
        if (!requestCache.ContainsKey(url)) {//when there is no request for this URL yet
          requestCache[url] = new WWW(url);
        }
        request = requestCache[url];
        yield return request;
        // Only the first waiter to resume removes the shared request, so the next attempt starts a
        // fresh download.
        if (requestCache.ContainsKey(url) && requestCache[url] == request) requestCache.Remove(url);

        if (string.IsNullOrEmpty(request.error) || retryTimes < 0) {
          break;
        }
      }

      if (string.IsNullOrEmpty(request.error)) {
        if (!imageCache.ContainsKey(url)) {
          imageCache[url] = request.texture;
        }
      } else {
        DebugInternal.LogWarning("error " + request.error);
      }
    }

    if (imageCache.ContainsKey(url)) {
      // Cancelling only blocks the callback; the download still completes and is cached.
      if (!cancelledRequests.ContainsKey((int)requestId) && callback != null) {
        callback(imageCache[url]);
      }
    } else {
      DebugInternal.LogWarning("No texture in cache for " + url);
    }
  }
}
