/*
 * Serves vector map styles and sprite sheets as an ASP.NET HTTP handler, dispatching on the query
 * string. A "style" parameter leads through a chain of ProcessStyleRequest overloads. They
 * validate parameters, resolve a style from VectorStyleRegistry (an exact version with optional
 * supplements, or a min/max range), merge supplements, set cacheability and write the style. A
 * "sprites" parameter leads to ProcessSpriteRequest, which finds the resource name and writes
 * either a PNG sheet or its JSON metadata. Failures go through SendError, which reports the
 * message in an "Error" header instead of a body.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using App.Geocoding;
using Zennetia.GeoBase.Mapping.VectorStyles;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    public class VectorStylePage : IHttpHandler
    {
        internal const string SpritesParameter = "sprites";
        internal const string PngExtension = ".png";
        internal const string JsonExtension = ".json";
        private const string ImageHandlerUrlToken = ".ashx/";
        private const string StyleParameter = "style";
        private const string MinVersionParameter = "minversion";
        private const string MaxVersionParameter = "maxversion";
        private const string VersionParameter = "version";
        private const string SupplementsParameter = "supplements";
        private const string ResourceParameter = "resource";

        #region Properties (1) 

        /// <summary>
        /// Returning false means ASP.NET does not reuse one handler instance across requests.
        /// </summary>
        public bool IsReusable
        {
            get
            {
                return false;
            }
        }

        #endregion Properties 

        #region Methods (12) 

        // Public Methods (1) 

        public void ProcessRequest(HttpContext context)
        {		  GeoBaseLicense.Verify();

            // Cross-origin handling runs before the try block, so it applies even when processing
            // later fails. The license check above it is also outside the try, so its exceptions
            // are not turned into a 500 here.
            CrossOriginHandler.SetAllowCrossSiteRequestOrigin(context);

            try
            {
                var query = context.Request.QueryString;

                // Presence is tested, not content, and style wins over sprites. An empty "style="
                // still takes the style path and is rejected there.
                if (query.Get(StyleParameter) != null)
                {
                    ProcessStyleRequest(context);
                }
                else if (query.Get(SpritesParameter) != null)
                {
                    ProcessSpriteRequest(context);
                }
                else
                {
                    SendBadRequest(context.Response, "No resource specified in request params");
                }
            }
            catch (Exception e)
            {
                // The exception text is only logged; the client receives a fixed 500 message.
                GeoStreamSettings.GeoStreamLog.LogException(e);
                SendError(context.Response, HttpStatusCode.InternalServerError, "An internal error occurred while processing the request");
            }
        }

        // Private Methods (11) 

        private static void SendBadRequest(HttpResponse response, string message)
        {
            SendError(response, HttpStatusCode.BadRequest, message);
        }

        private static void ProcessStyleRequest(HttpContext context)
        {
            var query = context.Request.QueryString;

            var styleName = query.Get(StyleParameter);
            if (String.IsNullOrEmpty(styleName))
            {
                SendBadRequest(context.Response, "No style name given");
                return;
            }

            var supplementsCsv = query.Get(SupplementsParameter);
            // Supplements arrive comma-separated, e.g. "roads_v1.2.0,labels_v2.0.1". An absent or
            // empty value yields no supplements.
            string[] supplements = string.IsNullOrEmpty(supplementsCsv) ? new string[0] : supplementsCsv.Split(',');

            var versionString = query.Get(VersionParameter);
            // Without "version", the request must be a range. Supplements are refused, and both
            // minversion and maxversion must parse as integers; a missing one fails TryParse and
            // falls through to the error below.
            if (string.IsNullOrEmpty(versionString))
            {
                if (supplements.Length > 0)
                {
                    SendBadRequest(context.Response, "Supplements cannot be requested with version ranges");
                    return;
                }

                int minBean, maxBean;
                if (    Int32.TryParse(query.Get(MinVersionParameter), out minBean)
                     && Int32.TryParse(query.Get(MaxVersionParameter), out maxBean))
                {
                    ProcessStyleRequest(context.Response, styleName, minBean, maxBean);
                    return;
                }
            }
            else
            {
                VectorStyleVersion version;
                if (VectorStyleVersion.TryParse(versionString, out version))
                {
                    ProcessStyleRequest(context.Response, styleName, version, supplements);
                    return;
                }
            }

            // Reached when no version is given and the range does not parse, or when
            // VectorStyleVersion.TryParse rejects the version string.
            SendBadRequest(context.Response, "Missing or invalid version");
        }

        /// <summary>
        /// Splits a token at its last "_v" followed by three dot-separated numbers. For example,
        /// "labels_v2.0.1" gives name "labels" and version "2.0.1", and the greedy name group makes
        /// "a_v1_v2.0.0" give name "a_v1".
        /// </summary>
        private static readonly Regex SupplementNameVersionRegex = new Regex("(?<name>.+)_v(?<version>[0-9]+\\.[0-9]+\\.[0-9]+)$");

        private static void ProcessStyleRequest(HttpResponse r, string name, VectorStyleVersion version, string[] supplements)
        {
            ResolvedStyle style;
            string message;
            // A failed exact-version lookup becomes a 404 carrying the registry's message.
            if (!VectorStyleRegistry.TryGetStyleVersion(name, version, out style, out message))
            {
                SendError(r, HttpStatusCode.NotFound, message);
                return;
            }

            if (supplements.Length != 0)
            {
                // Exact-version responses, with or without supplements, are cached as Public.
                // Range responses use NoCache instead.
                ProcessStyleRequest(r, style, supplements, HttpCacheability.Public);
                return;
            }

            ProcessStyleRequest(r, style, HttpCacheability.Public);
        }

        private static void ProcessStyleRequest(HttpResponse response, ResolvedStyle style, string[] supplements, HttpCacheability cacheability)
        {
            var supplementsToDownload = new List<Supplement>();

            foreach (var supplement in supplements)
            {
                // The first token that fails to match, parse or resolve ends the request with an
                // error, so no partial style is sent.
                var match = SupplementNameVersionRegex.Match(supplement);
                if (!match.Success)
                {
                    SendBadRequest(response, string.Format("Could not extract name and version from supplement {0}", supplement));
                    return;
                }

                var supName = match.Groups["name"];
                // The group is looked up through VersionParameter, whose value "version" matches
                // the regex group name.
                var supVersion = match.Groups[VersionParameter];

                VectorStyleVersion version;
                if (!VectorStyleVersion.TryParse(supVersion.ToString(), out version))
                {
                    SendBadRequest(response, string.Format("Could not parse version from {0}", supVersion));
                    return;
                }

                Supplement supplementToDownload;
                string message;
                // Each supplement is resolved by its own name and version together with the
                // resolved style's name.
                if (!VectorStyleRegistry.TryGetSupplementVersion(supName.ToString(), style.Name, version, out supplementToDownload, out message))
                {
                    SendError(response, HttpStatusCode.NotFound, message);
                    return;
                }
                supplementsToDownload.Add(supplementToDownload);
            }

            ProcessStyleRequest(response, style, supplementsToDownload, cacheability);
        }

        private static void ProcessStyleRequest(HttpResponse r, string name, int min, int max)
        {
            ResolvedStyle style;
            string message;
            if (!VectorStyleRegistry.TryGetStyleVersion(name, min, max, out style, out message))
            {
                SendError(r, HttpStatusCode.NotFound, message);
                return;
            }

            // A range result is sent with NoCache, whereas exact versions use Public.
            ProcessStyleRequest(r, style, HttpCacheability.NoCache);
        }

        private static void ProcessStyleRequest(HttpResponse response, ResolvedStyle style, List<Supplement> supplements, HttpCacheability cacheability)
        {
            // The checker carries the style into the TrueForAll predicate and keeps the message
            // from CanCombine.
            var checker = new SupplementCompatibilityChecker { Style = style, CompatibilityMessage = string.Empty };

            // TrueForAll stops at the first incompatible supplement, so CompatibilityMessage holds
            // that supplement's message. This failure is reported as a 500, not a 400.
            if (!supplements.TrueForAll(checker.IsCompatibleSupplement))
            {
                SendError(response, HttpStatusCode.InternalServerError, "A valid style and supplements found, but one or more supplements were incompatible with the style: \n" + checker.CompatibilityMessage);
                return;
            }
            
            // Combine runs only after every supplement has passed CanCombine, and its result
            // replaces the resolved style in the response.
            var updatedStyle = checker.Style.Combine(supplements);

            ProcessStyleRequest(response, updatedStyle, cacheability);
        }

        private sealed class SupplementCompatibilityChecker
        {
            public ResolvedStyle Style;
            public String CompatibilityMessage;

            internal bool IsCompatibleSupplement(Supplement supplement)
            {
                return Style.CanCombine(supplement, out CompatibilityMessage);
            }
        }

        private static void ProcessStyleRequest(HttpResponse response, ResolvedStyle style, HttpCacheability cacheability)
        {
            // Cacheability is set before SendAsResponse writes the style.
            response.Cache.SetCacheability(cacheability);

            style.SendAsResponse(response);
        }


        /// <summary>
        /// No body is written. The client sees only the status code and the "Error" header, with
        /// caching turned off.
        /// </summary>
        private static void SendError(HttpResponse response, HttpStatusCode errorCode, string message)
        {
            response.StatusCode = (int)errorCode;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.AddHeader("Error", message);
        }

        private static void ProcessSpriteRequest(HttpContext context)
        {
            var query = context.Request.QueryString;
            var response = context.Response;

            var spriteList = query.Get(SpritesParameter);
            var resourceName = query.Get(ResourceParameter);
            // The resource name comes from the "resource" parameter or, when that is absent or
            // empty, from the URL path after ".ashx/".
            if (String.IsNullOrEmpty(resourceName) && GetResourceFromRequest(context.Request.RawUrl, out resourceName) == false)
            {
                SendBadRequest(response, "No sprite resource name provided");
                return;
            }
            if (String.IsNullOrEmpty(spriteList))
            {
                SendBadRequest(response, "No sprite ids provided");
                return;
            }

            // Ids are passed on exactly as split, without trimming or removing empty entries.
            var spriteIds = spriteList.Split(',');

            ProcessSpriteRequest(response, spriteIds, resourceName);
        }

        private static void ProcessSpriteRequest(HttpResponse response, string[] spriteIds, string resource)
        {
            try
            {
                response.Cache.SetCacheability(HttpCacheability.Public);

                // Stripping both extensions gives the data type passed to SpriteSheetLoader, e.g.
                // "icons.png" gives "icons".
                var dataType = resource.Replace(PngExtension, string.Empty).Replace(JsonExtension, string.Empty);

                // Contains is used rather than EndsWith, and PNG is tested first. A resource
                // containing neither extension gets a 400.
                if (resource.Contains(PngExtension))
                {
                    response.ContentType = "image/png";
                    // The bitmap is encoded straight into the output stream and then disposed.
                    using (var bitmap = SpriteSheetLoader.GetSpriteSheetImage(spriteIds, dataType))
                    {
                        bitmap.Save(response.OutputStream, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                // metadata file
                else if (resource.Contains(JsonExtension))
                {
                    response.ContentType = "application/json";
                    var json = SpriteSheetLoader.GetSpriteSheetJson(spriteIds, dataType);

                    response.Write(json.ToString(2));
                }
                else
                {
                    SendBadRequest(response, string.Format("Resource type {0} is not supported", resource));
                }
            }
            catch (SpriteException e)
            {
                // Sprite failures pass their own HTTP status code through. Other exceptions
                // propagate to ProcessRequest's catch and become a 500.
                SendError(response, e.StatusCode, e.Message);
            }
        }

        /// <summary>
        /// Extracts the text between ".ashx/" and the next "?". For
        /// "/sprites.ashx/icons.png?sprites=a,b", the token sits at index 8, so the name starts at
        /// 14. The "?" is at 23, and a length of 23 − 14 = 9 yields "icons.png".
        /// </summary>
        private static bool GetResourceFromRequest(string requestUrl, out string spriteName)
        {
            spriteName = string.Empty;
            
            var tokenIndex = requestUrl.IndexOf(ImageHandlerUrlToken);
            if (tokenIndex < 0)
            {
                return false;
            }
            var imageTokenIndex = tokenIndex + ImageHandlerUrlToken.Length;

            // This holds the name's length, not an index. With no "?", IndexOf returns −1 and the
            // value goes negative; with "?" right after the token it is zero. Both cases return
            // false.
            var fileExtensionStartIndex = requestUrl.IndexOf('?', imageTokenIndex) - imageTokenIndex;
            if (fileExtensionStartIndex <= 0)
            {
                return false;
            }

            spriteName = requestUrl.Substring(imageTokenIndex, fileExtensionStartIndex);

            return true;
        }

        #endregion Methods 
    }
}
