/*
 * Builds one map image from external imagery servers by fetching its parts on separate threads and
 * stitching the results. FetchImagery starts one thread per part. Each thread runs RequestImage,
 * which calls FetchImageryWithRetries, stores the image or exception on its part, and then
 * decrements a shared counter. The last decrement sets the event that FetchImagery waits on.
 * Authentication tokens for each layer are held in a static dictionary behind one static lock and
 * are sent as a cookie.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

using App.Geocoding;
using Zennetia.GeoBase;
using Zennetia.GeoBase.Diagnostics;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.Repositories;

namespace Zennetia.GeoBase.GeoStream.Server.ExternalMapFetchers
{
    [Unobfuscated]
    class ExternalImageryFetcher
    {
        /// <summary>
        /// The retry check lets four requests through, at counts 0 to 3, and throws on the fifth
        /// pass.
        /// </summary>
        private const int MaxRetries = 3;
        /// <summary>
        /// Layers whose expiry exceeds this many minutes are treated as imagery-cache requests.
        /// </summary>
        private const int MaximumExpiryMinutesForExternalServers = 60;
        /// <summary>
        /// MakeWebRequest swallows only the code 0952 captured by this pattern.
        /// </summary>
        private static readonly Regex ArcImsErrorPattern = new Regex(@"\[ERR(?<errcode>[0-9]+)\]", RegexOptions.Compiled);

        /// <summary>
        /// Set by whichever request thread brings the counter to zero, whether its part succeeded
        /// or failed.
        /// </summary>
        private readonly ManualResetEvent _allRequestsCompletedSuccessfully = new ManualResetEvent(false);
        private readonly IImagePartRequestSource _requestProvider;
        private readonly ExternalLayer _layerInfo;
        private readonly Size _mapSize;
        private int _executingRequests;
        private readonly object _requestCounterKey = new object();
        private static readonly object AuthLock = new object();
        /// <summary>
        /// Shared by all fetcher instances and keyed by layer name, so a renewed token serves every
        /// later request for that layer.
        /// </summary>
        private static readonly Dictionary<string, Guid> LayerAuthTokens = new Dictionary<string, Guid>();

        public ExternalImageryFetcher(IImagePartRequestSource requestProvider, ExternalLayer layerInfo, Size mapSize)
        {
            _layerInfo = layerInfo;
            _requestProvider = requestProvider;
            _mapSize = mapSize;
        }

        /// <summary>
        /// Returns the stitched image when at least one part has no exception. A part error not on
        /// the layer's allowed list aborts the whole fetch.
        /// </summary>
        internal Image FetchImagery(bool ignoreInternalCache, FailureHandler failureHandler,
            out DateTime effectiveCacheStartTime, out bool isFallbackImage)
        {
            var threads = _requestProvider.GetImagePartRequests();

            if (_requestProvider.ShouldForceBlankResponse)
            {
                // force blank response
                effectiveCacheStartTime = GetEarliestEffectiveCacheStartTime(threads);
                isFallbackImage = false;
                return BlankImageFactory.CreateBitmap(_mapSize.Width, _mapSize.Height);
            }

            _executingRequests = threads.Count;
			if (_executingRequests == 0)
                throw new ExternalImageryFetchException("No image parts requested for supertile");

            // The cache bypass reaches the parts only for imagery-cache layers; for other servers
            // ignoreInternalCache has no effect.
            var ignoreCache = IsRequestToImageryCache(_layerInfo) && ignoreInternalCache;
            foreach (ImagePartRequest pair in threads)
            {
                // Copied from this thread because each part thread installs it as its own
                // repository before requesting.
                pair.Repository = Repository.CurrentThreadRepository;
                pair.LayerInfo = _layerInfo;
                pair.IgnoreCache = ignoreCache;
                pair.FailureHandler = failureHandler;
                GBThread.CreateThread(
                    () => RequestImage(pair),
                    null,
                    "RequestImage Thread",
                    ThreadPriority.Normal).Start();
            }

            // The layer timeout also limits each HTTP request, so the whole fetch, retries
            // included, must finish within one request timeout.
            var allRequestsSucceeded = _allRequestsCompletedSuccessfully.WaitOne(_layerInfo.RequestTimeout);
            if (!allRequestsSucceeded)
                throw new ExternalImageryFetchException("Timed out waiting for RequestImage Threads to complete");

            var allowedErrors = _layerInfo.TilePortionAllowedErrorStringList;
            var fetchSucceeded = true;
            Exception error = null;
            effectiveCacheStartTime = GetEarliestEffectiveCacheStartTime(threads);
            isFallbackImage = false;

            // Example with four parts: three images and one allowed error stitch normally, while
            // four allowed errors leave the flag true and the first error is thrown.
            foreach (var pair in threads)
            {
                if (pair.Exception == null)
                {
                    // The flag stays true only while every part seen so far has an exception.
                    fetchSucceeded = false;
                }
                else
                {
					if (!IsAllowedError(pair.Exception, allowedErrors))
						throw new ExternalImageryFetchException(pair.Exception.Message, pair.Exception);
						
                    if (error == null)
                        error = pair.Exception;
                }

                isFallbackImage = isFallbackImage || pair.IsFallbackImage;
            }

            if (fetchSucceeded)
                throw new ExternalImageryFetchException(error.Message, error);

            return ImageStitcher.CombineImages(threads, _mapSize, _layerInfo.Opacity);
        }

        /// <summary>
        /// An empty list yields the current UTC time.
        /// </summary>
        private DateTime GetEarliestEffectiveCacheStartTime(List<ImagePartRequest> requests)
        {
            if (requests.Count == 0)
                return DateTime.UtcNow;

            return ArrayUtils.Min(requests, a => a.EffectiveCacheStartTime);
        }

        /// <summary>
        /// canUseFallback is false when called between retries and true after the fetch has thrown.
        /// A non-null image ends the fetch with that image and its out values.
        /// </summary>
        [Unobfuscated]
        internal delegate Image FailureHandler(bool canUseFallback, out DateTime effectiveCacheStartTime, out bool isFallbackImage);

		/// <summary>
		/// Requests one URI and returns the decoded image with its cache start time and fallback
		/// flag. It retries connection failures without a response and responses that are not
		/// images. Timeouts, protocol errors and non-web exceptions go straight to the outer catch
		/// instead.
		/// </summary>
		public static Image FetchImageryWithRetries(Uri requestUri, ExternalLayer layerInfo, Zennetia.GeoBase.Diagnostics.ILogger logger, FailureHandler failureHandler, out DateTime effectiveCacheStartTime, out bool isFallbackImage)
		{
            Image img = null;
            var retryCount = 0;
            isFallbackImage = false;
			try
			{
				HttpWebResponse response;

				// catch exception and retry
				for (;;)
				{
					// Example: on the second pass retryCount is 1, so the handler is asked first
					// and may supply an image instead of another request.
					if (retryCount > 0 && failureHandler != null)
					{
						// Custom failure handler
						img = failureHandler.Invoke(false, out effectiveCacheStartTime, out isFallbackImage);
						if (img != null) return img;
					}

					if (retryCount++ > MaxRetries)
					{
						throw new ExternalImageryFetchException(
							string.Format("Failed to fetch imagery after {0} retries from {1}", MaxRetries, requestUri));
					}

					try
					{
						response = MakeWebRequest(requestUri, layerInfo);
					}
					catch (Exception ex)
					{
						string message = string.Format("Exception while fetching imagery from {0}.", requestUri);

                        var webEx = ex as WebException;
                        // These are rethrown at once, after any attached response is closed, and
                        // reach the failure handler with canUseFallback true.
                        if (webEx == null ||
                            webEx.Status == WebExceptionStatus.Timeout ||
                            webEx.Status == WebExceptionStatus.ProtocolError)
                        {
                            logger.LogException(ex, message);
                            if (webEx != null && webEx.Response != null)
                                webEx.Response.Close();
                            throw;
                        }

                        // Other web errors with a response are checked below like a normal
                        // response; those without one are retried.
                        if (webEx.Response != null)
                        {
                            logger.LogException(webEx, message);
                            response = (HttpWebResponse)webEx.Response;
                        }
                        else
                        {
                            logger.Warn(message + " Retrying...");
                            continue;
                        }
					}

					// Check for imagery cache error
					if (response.Headers["X-ImageryCacheError"] != null)
					{
						logger.Error("ImageryCache Error {0}", response.Headers["X-ImageryCacheError"]);
						try
						{
							// Always throws, so this branch never loops; the response is closed
							// either way.
							HandleImageryCacheError(response);
						}
						finally
						{
							response.Close();
						}
					}
					else if (response.ContentType.ToLower().Contains("image"))
						break;
					else
					{
						using (var sr = new StreamReader(response.GetResponseStream()))
						{
							string content = null;
							try
							{
								content = sr.ReadToEnd();
								logger.Error("Imagery Fetch Error, the request to {0} returned an error: {1}", requestUri,
											 content);
							}
							catch (Exception ex)
							{
								logger.LogException(ex, "Imagery Fetch Error, the request to {0} did not return an image", requestUri);
							}

							var ex_msg =
								string.Format(
									"Imagery Fetch Error, the Imagery provider did not return any imagery for {0}.",
									requestUri);

							// Content matching an allowed error is thrown wrapped as an inner
							// exception, which the Exception overload of IsAllowedError inspects
							// later. Other content is logged and retried.
							if (IsAllowedError(content, layerInfo.TilePortionAllowedErrorStringList))
								throw new ExternalImageryDataUnavailableException(ex_msg,
																				  string.IsNullOrEmpty(content)
																					  ? null
																					  : new ExternalImageryDataUnavailableException(
																							content));
							logger.Error(ex_msg + "\n" + content);
							continue;
						}
					}
				}

				try
				{
					// read image stream till the end of it
					using (Stream stream = response.GetResponseStream())
					{
						// create image from stream
                        img = Image.FromStream(stream);
						logger.Trace("Received response");
					}

					long effectiveCacheStartTimeTicks;
					// TileFetched is read as a UTC Windows file time; a missing or unparsable
					// header gives the current time.
					if (response.Headers["TileFetched"] != null &&
						long.TryParse(response.Headers["TileFetched"], out effectiveCacheStartTimeTicks))
					{
						effectiveCacheStartTime = DateTime.FromFileTimeUtc(effectiveCacheStartTimeTicks);
                    }
                    else
						effectiveCacheStartTime = DateTime.UtcNow;

                    isFallbackImage = response.Headers["IsFallback"] != null;
                }
				catch (Exception ex)
				{
					logger.LogException(ex, "Imagery Fetch Error");
					throw;
				}
			}
			catch (Exception)
			{
				// After the retry limit throws, retryCount is 5, so 4 <= 3 fails and the handler
				// is skipped. Earlier failures leave it at most 4, and the handler is called.
				if (retryCount - 1 <= MaxRetries && failureHandler != null)
				{
					// Custom failure handler
					img = failureHandler.Invoke(true, out effectiveCacheStartTime, out isFallbackImage);
					if (img != null) return img;
				}
				throw;
			}

			return img;
		}

		/// <summary>
		/// The outer finally stores the result and decrements the counter even when the fetch
		/// throws, so FetchImagery's wait is still released.
		/// </summary>
		private void RequestImage(object obj)
		{
			var pair = (ImagePartRequest) obj;
			Repository.CurrentThreadRepository = pair.Repository;

			var layerInfo = pair.LayerInfo;
			Image img = null;

			try
			{
				var requestUri = new Uri(pair.RequestUri);
				GeoStreamSettings.WMSLogger.Trace("Requesting {0}", requestUri);
				Log.Trace("Requesting {0}", requestUri);

				try
				{
					DateTime effectiveCacheStartTime;
					bool isFallbackImage;

					img = FetchImageryWithRetries(requestUri, layerInfo, GeoStreamSettings.WMSLogger, pair.FailureHandler, out effectiveCacheStartTime, out isFallbackImage);
					pair.IsFallbackImage = isFallbackImage;
					pair.EffectiveCacheStartTime = effectiveCacheStartTime;
				}
				catch (ImageryCacheAuthenticationException ex)
				{
					// The token is renewed for later requests, but this part still records the
					// failure.
					TryRenewAuthToken(pair.LayerInfo.Name, pair.LayerInfo.AuthUrl);
					pair.Exception = ex;
                }
                catch (Exception ex)
                {
                    pair.Exception = ex;
                }
                finally
                {
					// Tells the layer whether an image was obtained, on success and failure alike.
					layerInfo.LayerFetched(img != null);
                }
            }
            finally
            {
                pair.ResponseImage = img;
				DecrementRequestCount();
			}
        }

		private void DecrementRequestCount()
		{
			lock (_requestCounterKey)
			{
				if (--_executingRequests == 0)
					_allRequestsCompletedSuccessfully.Set();
			}
		}

		/// <summary>
		/// Stores a new token under the layer name and returns false on any failure instead of
		/// throwing. The lock is re-entrant, so a call from TryGetAuthenticationCookie while it
		/// holds AuthLock does not deadlock.
		/// </summary>
		internal static bool TryRenewAuthToken(string layerName, string authUrl)
		{
			
			try
			{
				lock (AuthLock)
				{
					var authToken = Tile.GetSatelliteAuthToken(authUrl);
					LayerAuthTokens[layerName] = authToken;
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static bool IsRequestToImageryCache(ExternalLayer layerInfo)
		{
			// Example: ExpiryMinutes 120 gives true; 60 gives false.
			return (layerInfo.ExpiryMinutes > MaximumExpiryMinutesForExternalServers);
		}

		
		/// <summary>
		/// Checks only the inner exception's message, where allowed-error response content is
		/// placed. An exception without an inner one, or an empty list, is never allowed.
		/// </summary>
		private bool IsAllowedError(Exception ex, string[] allowedErrors)
		{
			if(ex.InnerException != null && !ArrayUtils.IsNullOrEmpty(allowedErrors))
			{
				var exception_message = ex.InnerException.Message;
				
				foreach(var allowed_error in allowedErrors)
				{
					if(!string.IsNullOrEmpty(allowed_error) && exception_message.Contains(allowed_error))
						return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// A null list allows nothing, and empty entries are skipped so they cannot match every
		/// response.
		/// </summary>
		private static bool IsAllowedError(string responseContent, string[] allowedErrors)
		{
			if (allowedErrors == null)
				return false;

			foreach (var allowedError in allowedErrors)
			{
				if (!string.IsNullOrEmpty(allowedError) && responseContent.Contains(allowedError))
					return true;
			}

			return false;
		}

		private static void HandleImageryCacheError(HttpWebResponse response)
		{
			// The ReAuthenticate header selects the exception that makes RequestImage renew the
			// layer's token.
			if (response.Headers["ReAuthenticate"] != null)
				throw new ImageryCacheAuthenticationException("Image Cache authentication failed.");
			throw new ExternalImageryImageryCacheFetchException(response.Headers["X-ImageryCacheError"]);
		}

		/// <summary>
		/// Returns null instead of throwing when the failure message carries code 0952; any other
		/// exception is rethrown.
		/// </summary>
		private static HttpWebResponse MakeWebRequest(Uri requestUri, ExternalLayer layerInfo)
		{
			HttpWebResponse response = null;
			try
			{
				var timeoutInMs = (int) layerInfo.RequestTimeout.TotalMilliseconds;
				var request = (HttpWebRequest) HttpWebRequest.Create(requestUri);
				request.Timeout = timeoutInMs;
				request.ReadWriteTimeout = timeoutInMs;

				if(!string.IsNullOrEmpty(layerInfo.UserAgent))
					request.UserAgent = layerInfo.UserAgent;

				Cookie cookie;
				// A token cookie takes precedence. Basic credentials are used only for layers
				// without an auth URL that have both a username and a password.
				if (TryGetAuthenticationCookie(out cookie, layerInfo, requestUri))
				{
					request.CookieContainer = new CookieContainer();
					request.CookieContainer.Add(cookie);
				}
				else if (!string.IsNullOrEmpty(layerInfo.Username) && !string.IsNullOrEmpty(layerInfo.Password))
					request.Credentials = new NetworkCredential(layerInfo.Username, layerInfo.Password);

				response = (HttpWebResponse) request.GetResponse();
			}
			catch (Exception ex)
			{
				var errorMatch = ArcImsErrorPattern.Match(ex.Message);
				if (!(errorMatch.Success && errorMatch.Groups["errcode"].Value == "0952"))
					throw;
			}
			return response;
		}

		/// <summary>
		/// On first use for a layer, fetches and caches a token. If that fails, the error is logged
		/// and thrown, so false means only that the layer has no auth URL.
		/// </summary>
		private static bool TryGetAuthenticationCookie(out Cookie authenticationCookie, ExternalLayer layerInfo, Uri requestUri)
		{
			authenticationCookie = null;

			if (string.IsNullOrEmpty(layerInfo.AuthUrl))
				return false;

			string authToken;
			lock (AuthLock)
			{
				if (!LayerAuthTokens.ContainsKey(layerInfo.Name))
				{
				    if (!TryRenewAuthToken(layerInfo.Name, layerInfo.AuthUrl))
				    {
				        GeoStreamSettings.WMSLogger.Error(
				            "External Imagery layer {0} failure. Unable to authenticate with external server at url: {1}",
				            layerInfo.Name, layerInfo.AuthUrl);
				        throw new ExternalImageryImageryCacheFetchException(
				            "Unable to authenticate with imagery cache for imagery layer " + layerInfo.Name);
				    }
				}

				authToken = LayerAuthTokens[layerInfo.Name].ToString();
			}

			// Scoped to the request host with path /, so it accompanies this request.
			authenticationCookie = new Cookie("a", authToken, "/", requestUri.Host);
			return true;
		}

    }
}
