using System;
using System.Collections.Generic;

namespace TidyCmd
{
    /// <summary>
    /// Web Page common code
    /// </summary>
    class WebPageCmd : WebCmd
    {
        public static String IgnoredDuplicate = "Duplicate";
        /// <summary>
        /// Keys are full URI strings. A value stays null from the moment ValidPath marks the page
        /// until LoadPage stores its result.
        /// </summary>
        public Dictionary<String, WebInfo> visitedPages = new Dictionary<string, WebInfo>();

        /// <summary>
        /// Determine if uri is valid to process.
        /// </summary>
        /// <param name="baseUri"></param>
        /// <param name="fileUri"></param>
        /// <param name="mode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override bool ValidPath(Uri baseUri, Uri fileUri, string mode, ref string msg)
        {
            // Because GetData calls this override, a page is marked visited before it is fetched,
            // so recursive loads of the same page stop here.
            bool check = base.ValidPath(baseUri, fileUri, mode, ref msg);
            if ( check )
            { 
                // Only process unseen web pages
                if (visitedPages.ContainsKey(fileUri.ToString()))
                {
                    msg = IgnoredDuplicate;
                    return false;
                }
                else
                    visitedPages.Add(fileUri.ToString(), null);
            }
            return check;
        }


        /// <summary>
        /// Determine if pair of strings can make valid url.
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="urlPath"></param>
        /// <param name="mode"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ValidPath(String basePath, String urlPath, string mode, ref string msg)
        {
            bool valid = false;
            try
            {
                Uri baseUri = new Uri(basePath);
                Uri fileUri = MakeUri(baseUri, urlPath);
                // Calling this overload also marks the page visited, so a later LoadPage of the
                // same URL reports a duplicate.
                valid = ValidPath(baseUri, fileUri, mode, ref msg);
            }
            catch (UriFormatException ex)
            { msg = ex.Message; }
            catch (Exception ex)
            { msg = ex.Message; }
            return (valid);
        }


        /// <summary>
        /// Load page found by combining base path with url path
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="urlPath"></param>
        /// <param name="msg"></param>
        /// <param name="mode"></param>
        /// <param name="urlType"></param>
        /// <param name="procData"></param>
        /// <returns></returns>
        public WebInfo LoadPage(string basePath, String urlPath, ref string msg, string mode, string urlType, ProcData procData)
        {
            WebInfo webInfo = null;
            try
            {
                Uri baseUri = new Uri(basePath);
                Uri fileUri = MakeUri(baseUri, urlPath);

                webInfo = GetData(baseUri, fileUri, ref msg, mode, urlType, procData);

                // On a duplicate the earlier result is returned; it is null if that first load has
                // not finished storing its result.
                if (!msg.Equals(IgnoredDuplicate))
                    visitedPages[fileUri.ToString()] = webInfo;     // Save url as processed
                else
                    webInfo = visitedPages[fileUri.ToString()];     // fetch saved info.
            }
            catch (Exception ex)
            { msg = ex.Message; }
            return (webInfo);
        }
    }


}
