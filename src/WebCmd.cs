/*
 * Decides whether a URL may be fetched and fetches it over HTTP. GetData first calls the virtual
 * ValidPath, so a subclass can add its own rules, then requests the URL with five-second limits,
 * copies response headers and timing into a WebInfo and hands the body to an optional ProcData
 * callback. Outcomes return through the WebInfo's mValid flag and a ref message string; exceptions
 * are caught and turned into that message.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Diagnostics;

namespace TidyCmd
{
    /// <summary>
    /// Web common code
    /// </summary>
    class WebCmd
    {
        /// <summary>
        /// Values ValidPath stores in msg, so callers can compare the message to learn why a URL
        /// was rejected.
        /// </summary>
        public static string MissingHostName = "Missing host name";
        public static string HostChanged = "Host changed";

        /// <summary>
        /// Create absolut URI from base and file names.
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        protected Uri MakeUri(Uri baseUri, String filePath)
        {
            return new Uri(baseUri, filePath);
        }


        /// <summary>
        /// Validate if uri is reachable using same host as base and correct filename extension
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="fileUri"></param>
        /// <param name="mode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public virtual bool ValidPath(Uri baseUri, Uri fileUri, string mode, ref string msg)
        {
            if (fileUri.Host.Length > 0 )
            {
                // A null, empty or other mode lets any host through; a mode starting with host
                // requires the file's host to equal the base's.
                if (!string.IsNullOrEmpty(mode) && mode.StartsWith("host") && !fileUri.Host.Equals(baseUri.Host))
                {
                    msg = HostChanged;
                    return false;
                }
            }
            else
            {
                // Host-less file URIs pass only for .htm, .html or .xhtml, matched against each
                // entry of the list; they return without setting msg.
                if (fileUri.IsFile)
                {
                    // Lowercasing lets .HTML match; a path with no extension yields an empty
                    // string, which matches no entry.
                    string ext = Path.GetExtension(fileUri.AbsolutePath).ToLower();
                    const string urlExtensions = ".htm|.html|.xhtml";
                    return urlExtensions.Split('|').Contains(ext);
                }
                else
                    msg = MissingHostName;
                return (false);
            }
            return true;
        }


        /// <summary>
        /// Result of one fetch; mValid stays false unless GetData sets it, so untouched defaults
        /// describe a rejected or failed fetch.
        /// </summary>
        public class WebInfo
        {
            public bool mValid;
            public string mPath = string.Empty;

            public string contentType = string.Empty;
            public long contentLength = 0;
            public DateTime lastModified = DateTime.MinValue;
            public string server = string.Empty;
            public TimeSpan loadTime = TimeSpan.FromSeconds(0);

            /// <summary>
            /// Lets callers test a WebInfo directly in a condition, with null counting as false.
            /// </summary>
            public static implicit operator bool(WebInfo webInfo)
            {
                return webInfo != null && webInfo.mValid;
            }

            public string Summary()
            {
                string result = string.Format("Length:{0:N0} Type:{1} ", contentLength, contentType);
                string sub = string.Empty;
                // Server details are added only when a server name or a last-modified time was
                // received; numbers use the current culture's formatting.
                if ( !string.IsNullOrEmpty(server) || lastModified != DateTime.MinValue)
                {
                    sub = string.Format("Server:{0} Last-Modified:{1:g} LoadSeconds:{2:N1}", server, lastModified, loadTime.TotalSeconds);
                }
                result = result + sub;
                return result;
            }
        }

        /// <summary>
        /// Receives the response body stream and the URL text; GetData ignores the returned int.
        /// </summary>
        public delegate int ProcData(Stream inStr, string path);

        /// <summary>
        /// Get web data.
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="fileUri"></param>
        /// <param name="msg"></param>
        /// <param name="mode"></param>
        /// <param name="urlType"></param>
        /// <param name="procData"></param>
        /// <returns></returns>
        public WebInfo GetData(Uri baseUri, Uri fileUri, ref string msg, string mode, string urlType, ProcData procData)
        {
            WebInfo webInfo = new WebInfo();
            // Set before validation so even a rejected URL reports its path.
            webInfo.mPath = fileUri.ToString();

            try
            {
                if (ValidPath(baseUri, fileUri, mode, ref msg))
                {
                    HttpWebRequest webRequest = WebRequest.Create(fileUri) as HttpWebRequest;
                    webRequest.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/39.0.2171.71 Safari/537.36";
                    // The two ServicePoint limits apply to the point shared by requests to the
                    // same host, not just this request.
                    webRequest.Timeout = 5000; // 5 second timeout
                    webRequest.ServicePoint.ConnectionLeaseTimeout = 5000;
                    webRequest.ServicePoint.MaxIdleTime = 5000;
                
                    var watch = new Stopwatch();
                    watch.Start();
                    var httpResponse = webRequest.GetResponse() as HttpWebResponse;
                    // Measures only up to GetResponse returning, not the body read later by
                    // procData.
                    webInfo.loadTime = watch.Elapsed;

                    webInfo.contentType = httpResponse.ContentType;
                    webInfo.contentLength = httpResponse.ContentLength;
                    webInfo.lastModified = httpResponse.LastModified;
                    webInfo.server = httpResponse.Server;

                    // Valid needs status OK, a received response and, when urlType is given, a
                    // content type starting with it: text/html accepts text/html; charset=utf-8.
                    webInfo.mValid = httpResponse.StatusCode == HttpStatusCode.OK
                            && webRequest.HaveResponse
                            && (string.IsNullOrEmpty(urlType) || httpResponse.ContentType.StartsWith(urlType));

                    // When a followed redirect ends on a different URI, msg reports it even while
                    // the fetch stays valid.
                    if (webInfo.mValid && webRequest.AllowAutoRedirect && !httpResponse.ResponseUri.Equals(fileUri))
                    {
                        // Only the path is checked, query excluded; a path containing error in any
                        // letter case, such as /Errors/x.htm, marks the fetch invalid.
                        if (httpResponse.ResponseUri.GetLeftPart(UriPartial.Path).ToLower().Contains("error"))
                        {
                            webInfo.mValid = false;
                            msg = httpResponse.ResponseUri.GetLeftPart(UriPartial.Path);
                        }
                        else
                            msg = "Redirected to " + httpResponse.ResponseUri.AbsoluteUri;
                    }

                    if (webInfo.mValid && procData != null)
                    {
                        Console.Error.WriteLine(httpResponse.ContentType + " " + fileUri);
                        procData(httpResponse.GetResponseStream(), fileUri.ToString());
                    }
                    else if (httpResponse.StatusCode != HttpStatusCode.OK)
                    {
                        msg = httpResponse.StatusDescription;
                    }
                    httpResponse.Close();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including one thrown by the callback, replaces msg; webInfo keeps
                // whatever fields were filled before the exception.
                msg = ex.Message;
            }
            return (webInfo);
        }

    }
}
