/*
 * Wraps image part requests from another source so each one carries a signed timestamp and the
 * current time step for the layer's product code. The time step comes from a signed call to the
 * layer's TimeStepUrl and is kept in a static cache keyed by product code, so every instance with
 * the same product code shares one entry. A per-product lock lets one thread at a time refresh a
 * product, and the lock on the cache dictionary guards every read and write of entries. Control
 * runs from GetImagePartRequests through WrapRequest and GetTimeStep, then through UpdateTimeStep
 * into StoreTimeStep, RecordUnchanged or StoreError. Failed or unchanged refreshes raise a failure
 * count that holds off the next refresh for up to 90 seconds.
 */
using System;
using System.Net;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Zennetia.GeoBase.GeoStream.Server;
using Zennetia.GeoBase.Nii.JSON;

namespace App.Geocoding
{
    internal class BaronImageryFetcher : IImagePartRequestSource
    {
        /// <summary>
        /// Locked on itself for every access. An entry is either a parsed time step, an empty
        /// marker from CreateEmpty, or a stored error.
        /// </summary>
        private static readonly Dictionary<string, CachedTimeStep> timeSteps = new Dictionary<string, CachedTimeStep>();

        /// <summary>
        /// One lock object per product code, created on first use and never removed, so refreshes
        /// of different products don't block each other.
        /// </summary>
        private static readonly Dictionary<string, object> productLocks = new Dictionary<string, object>();
        private readonly IImagePartRequestSource source;
        private readonly ExternalLayer layer;
        private readonly Object updateLock;
        /// <summary>
        /// WrapRequest sets this to true when the time step is null or empty; nothing in this class
        /// sets it back to false.
        /// </summary>
        private bool shouldForceBlankResponse;

        public BaronImageryFetcher(ExternalLayer layer, IImagePartRequestSource source)
        {
            this.source = source;
            this.layer = layer;
            // Instances with the same product code get the same lock object.
            updateLock = GetProductLock(layer.ProductCode);
        }

        public bool ShouldForceBlankResponse
        {
            get { return shouldForceBlankResponse; }
            set { shouldForceBlankResponse = value; }
        }

        public List<ImagePartRequest> GetImagePartRequests()
        {
            // Every request from the wrapped source goes through WrapRequest, so an exception from
            // the time step lookup fails the whole conversion.
            return new List<ImagePartRequest>(Zennetia.GeoBase.ArrayUtils.ConvertAll(source.GetImagePartRequests(), WrapRequest));
        }

        private string GetTimeStep(out DateTime created, out DateTime validTime)
        {
            // The refresh check runs under the product lock, so concurrent callers wait and then
            // re-check NeedsUpdate instead of each sending a request.
            lock (updateLock)
            {
                if (NeedsUpdate)
                {
                    UpdateTimeStep(layer);
                }
            }
            // The entry exists here because NeedsUpdate is true when it is missing, and each
            // successful refresh path stores one.
            lock (timeSteps)
            {
                CachedTimeStep c =
                    timeSteps[layer.ProductCode];
                created = c.CreatedUtc;
                if (c.Error != null)
                {
                    // A stored error is rethrown on each call until a later refresh replaces it.
                    throw c.Error;
                }
                // A zero MinutesInFuture yields MinValue, which WrapRequest reads as "no valid
                // time" and then uses the created time for expiry.
                validTime =
                    layer.MinutesInFuture == 0
                        ? DateTime.MinValue
                        : c.GetValidTime(layer.MinutesInFuture);
                return c.Time;
            }
        }

        private bool NeedsUpdate
        {
            get
            {
                lock (timeSteps)
                {
                    CachedTimeStep c;
                    if (!timeSteps.TryGetValue(layer.ProductCode, out c))
                    {
                        return true;
                    }
                    // Empty and error entries have CreatedUtc of MinValue, so their Age is huge
                    // and they always count as outdated; only the retry time holds them back.
                    bool isOutdated = c.Age.TotalMinutes >
                                                             layer.TimeStepUpdateMinutes;
                    bool mayRetry = c.FailureCount == 0 ||
                                                             DateTime.UtcNow > c.RetryAfter;
                    return isOutdated && mayRetry;
                }
            }
        }

        private string CreateSignature(int timestamp)
        {
            return CreateSignature(layer, timestamp);
        }

        private static int GetUnixTimestamp()
        {
            // Whole seconds since the Unix epoch in UTC; the fraction is truncated by the cast.
            return (int) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        private static string CreateSignature(ExternalLayer layer,
                                                       int timestamp)
        {
            // HMAC-SHA1 of "AccessKey:timestamp", keyed with the UTF-8 bytes of SecretKey.
            byte[] key = Encoding.UTF8.GetBytes(layer.SecretKey);
            using (var sha1 = new HMACSHA1(key))
            {
                byte[] hash =
                    sha1.ComputeHash(
                        Encoding.UTF8.GetBytes(string.Format("{0}:{1}", layer.AccessKey,
                                                             timestamp)));
                // Base64 made URL-style by swapping '+' for '-' and '/' for '_', then URL-encoded,
                // which also escapes any '=' padding.
                return HttpUtility.UrlEncode(Convert.ToBase64String(hash).Replace("+", "-").Replace("/",
                                                                                                                "_"));
            }
        }

        private static string SignUrl(string url, int timestamp,
                                                       string signature)
        {
            // Uses '&' when the URL already has a query string, otherwise '?'.
            return string.Format("{0}{1}sig={2}&ts={3}", url,
                                 url.Contains("?") ? "&" : "?", signature, timestamp);
        }

        private static object GetProductLock(string productCode)
        {
            // Creation happens under the lock, so two threads asking for a new product code get
            // the same object.
            lock(productLocks)
            {
                if (!productLocks.ContainsKey(productCode))
                {
                    productLocks[productCode] = new object();
                }
                return productLocks[productCode];
            }
        }

        private class CachedTimeStep
        {
            public DateTime CreatedUtc;
            public string Time;
            public Exception Error;
            public int FailureCount;
            public readonly List<DateTime> ValidTimes = new List<DateTime>();

            /// <summary>
            /// Until the first RecordFailure this holds the construction time; NeedsUpdate ignores
            /// RetryAfter while FailureCount is 0.
            /// </summary>
            private DateTime lastFailureUtc = DateTime.UtcNow;

            public DateTime RetryAfter
            {
                get
                {
                    // Delay is 5 * 2^min(FailureCount, 5) seconds, capped at 90: 1 failure gives
                    // 10s, 2 give 20s, 3 give 40s, 4 give 80s, 5 or more give 160s, cut to 90s.
                    int backoffFactor = (int) Math.Pow(2, Math.Min(FailureCount, 5));
                    int delaySeconds = 5*backoffFactor;
                    return lastFailureUtc.AddSeconds(Math.Min(delaySeconds, 90));
                }
            }

            public void RecordFailure()
            {
                FailureCount++;
                lastFailureUtc = DateTime.UtcNow;
            }

            public bool IsEmpty
            {
                // Only entries from CreateEmpty are empty; error entries have Error set.
                get { return CreatedUtc == DateTime.MinValue && Error == null && Time == null; }
            }

            public TimeSpan Age
            {
                get { return DateTime.UtcNow - CreatedUtc; }
            }

            public DateTime GetValidTime(int minutesInFuture)
            {
                if (ValidTimes == null || ValidTimes.Count == 0)
                {
                    return DateTime.MinValue;
                }
                // Finds the valid time at or just before now + minutesInFuture, which depends on
                // ValidTimes being sorted. With 10:00, 10:15 and 10:30, a target of 10:20 gives
                // ~2, and the code returns 10:15. A target of 09:50 gives ~0 and returns 10:00,
                // and one past 10:30 gives ~3 and returns 10:30.
                int index = ValidTimes.BinarySearch(DateTime.UtcNow + TimeSpan.FromMinutes(minutesInFuture));
                if (index < 0)
                {
                    index = ~index;
                    return
                        ValidTimes[index == 0
                                                              ? index
                                                              : index - 1];
                }
                return ValidTimes[index];
            }

            public static CachedTimeStep FromJson(JSONObject json)
            {
                var timeStep = new CachedTimeStep
                                                   {
                                                       CreatedUtc = DateTime.Parse((string) json["created"]).ToUniversalTime(),
                                                       Time = (string) json["time"],
                                                   };
                // valid_times is optional. Its entries are parsed to UTC and sorted for the binary
                // search in GetValidTime.
                if (json.has("valid_times") && json["valid_times"] is EncodedStops)
                {
                    foreach (object item in ((EncodedStops)json["valid_times"]).Values)
                    {
                        timeStep.ValidTimes.Add(DateTime.Parse((string) item).
                            ToUniversalTime());
                    }
                    timeStep.ValidTimes.Sort();
                }

                return timeStep;
            }

            public static CachedTimeStep FromException(Exception error)
            {
                return new CachedTimeStep {Error = error, CreatedUtc = DateTime.MinValue};
            }

            public static CachedTimeStep CreateEmpty()
            {
                return new CachedTimeStep {CreatedUtc = DateTime.MinValue};
            }
        }

        private static void UpdateTimeStep(ExternalLayer layer)
        {
            int timestamp = GetUnixTimestamp();
            string signature = CreateSignature(layer,
                                                                                          timestamp);
            string url = SignUrl(
                layer.TimeStepUrl,
                timestamp,
                signature);

            var request = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                var response = (HttpWebResponse) request.GetResponse();
                // A 401 or 403 becomes a BaronException, which the catch below wraps like any
                // other failure.
                if (response.StatusCode == HttpStatusCode.Unauthorized ||
                    response.StatusCode == HttpStatusCode.Forbidden)
                {
                    var message = "Update request failed to authorize: " + response.StatusDescription;
                    response.Close();
                    throw new BaronException(message);
                }
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    string body = reader.ReadToEnd();
                    var entries = new List<JSONObject>();
                    // Only JSONObject items are kept, and only the first of them is stored.
                    foreach (object item in new EncodedStops(body).Values)
                    {
                        if (item is JSONObject)
                        {
                            entries.Add(item as JSONObject);
                        }
                    }
                    if (entries.Count == 0)
                    {
                        RecordUnchanged(layer);
                    }
                    else
                    {
                        StoreTimeStep(layer, entries[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                (ex as WebException)?.Response?.Close();
                // The message depends only on the layer name, so repeated failures give the same
                // message and StoreError counts them as repeats instead of replacing the entry.
                var error = new BaronException("Failed to update time step for Baron layer " + layer.Name,
                                                                   ex);
                StoreError(layer, error);
                throw error;
            }
        }

        private static void StoreTimeStep(ExternalLayer layer, JSONObject json)
        {
            // Parse errors thrown here propagate to UpdateTimeStep's catch and end up stored as an
            // error entry.
            var timeStep = CachedTimeStep.FromJson(json);
            lock (timeSteps)
            {
                if (!timeSteps.ContainsKey(layer.ProductCode))
                {
                    timeSteps[layer.ProductCode] = timeStep;
                }
                else
                {
                    MergeTimeStep(layer, timeStep);
                }
                // This also runs on the entry just stored or kept; when that entry is recent,
                // RecordUnchanged raises its FailureCount, which sets the backoff NeedsUpdate
                // checks. The nested lock on timeSteps is re-entrant.
                RecordUnchanged(layer);
            }
        }

        private static void MergeTimeStep(ExternalLayer layer, CachedTimeStep candidate)
        {
            CachedTimeStep current = timeSteps[layer.ProductCode];
            // Called with the timeSteps lock held. A candidate replaces the current entry only
            // when it is younger than the stale threshold and newer than the current one.
            bool isFresh = candidate.Age <
                                                     GetStaleAfter(layer);
            if (isFresh && candidate.CreatedUtc > current.CreatedUtc)
            {
                timeSteps[layer.ProductCode] = candidate;
                return;
            }
            // Same creation time, or an empty current entry, counts as a failure on the current
            // entry. Other older candidates are dropped without any change.
            if (candidate.CreatedUtc ==
                current.CreatedUtc || current.IsEmpty)
            {
                current.RecordFailure();
            }
        }

        private static void StoreError(ExternalLayer layer, Exception error)
        {
            lock (timeSteps)
            {
                CachedTimeStep existing;
                bool hasError = timeSteps.TryGetValue(layer.ProductCode, out existing) &&
                                                         existing.Error != null;
                // A repeat of the same message only raises the count. A different error, or a
                // non-error entry, is replaced by a new error entry with FailureCount 0, so
                // NeedsUpdate allows an immediate retry.
                if (hasError && existing.Error.Message == error.Message)
                {
                    existing.RecordFailure();
                    return;
                }
                timeSteps[layer.ProductCode] = CachedTimeStep.FromException(error);
            }
        }

        private static void RecordUnchanged(ExternalLayer layer)
        {
            lock (timeSteps)
            {
                TimeSpan staleAfter = GetStaleAfter(layer);

                CachedTimeStep existing;
                // Empty or still-recent entries are kept and counted as a failure. Missing, stale
                // and error entries are replaced by an empty entry, whose null Time makes
                // WrapRequest force a blank response.
                bool isRecent = timeSteps.TryGetValue(layer.ProductCode, out existing) &&
                                                         (existing.IsEmpty ||
                                                          existing.Age < staleAfter);
                if (isRecent)
                {
                    existing.RecordFailure();
                    return;
                }
                timeSteps[layer.ProductCode] = CachedTimeStep.CreateEmpty();
            }
        }

        private static TimeSpan GetStaleAfter(ExternalLayer layer)
        {
            // Integer division: 60 minutes gives a margin of 10, so 70 minutes; 12 gives 2, raised
            // to 5, so 17 minutes.
            var margin = Math.Max(5, layer.TimeStepUpdateMinutes/6);
            return TimeSpan.FromMinutes(layer.TimeStepUpdateMinutes + margin);
        }

        private ImagePartResponse WrapRequest(ImagePartRequest request)
        {
            // The signature uses its own fresh timestamp and does not depend on the cached time
            // step.
            int timestamp = GetUnixTimestamp();
            string signature = CreateSignature(timestamp);

            DateTime created, validTime;
            string time = GetTimeStep(out created,
                                                                                         out validTime);
            if (string.IsNullOrEmpty(time))
            {
                ShouldForceBlankResponse = true;
            }
            // Expiry is the valid time minus MinutesInFuture; a valid time of 10:15 with 30
            // minutes gives 09:45. Without a valid time the time step's created time is used,
            // which is MinValue for an empty entry.
            return new ImagePartResponse(request,
                                                    time, timestamp, signature, validTime)
            {
                ExpiresAt = (validTime == DateTime.MinValue
                                                        ? created
                                                        : validTime -
                                                          TimeSpan.FromMinutes(layer.MinutesInFuture))
            };
        }
    }
}
