/*
 * Asks an update service for this application's latest release and parses the plain-text reply
 * into a read-only record of name, version, size, date and download address. GetUpdateInfo builds
 * the query from the assembly name, reads the reply, and matches it against a regex built once in
 * the static constructor. Only a full match yields an instance; otherwise null comes back.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace Ralrozo.Win.SqlDataToScript {
   public class UpdateUtility {
      private Version m_oVersion;
      private DateTime m_tPublishDate;
      private string m_sName;
      private string m_sDownloadUrl;
      private int m_iSize;

      private static Regex m_oRegEx;

      static UpdateUtility() {
         // Expects Name, Version, Size, Date and Url lines in that order. Group 2 is the whole
         // version and groups 3 to 6 are its four parts, written without leading zeros. Group 7 is
         // the size, 8 the date and 9 the url.
         m_oRegEx = new Regex("^\\s*Name:(.+)\\r?\\n*" +
                                  @"Version:(((?:[1-9]\d{0,9})|\d)\.((?:[1-9]\d{0,9})|\d)\.((?:[1-9]\d{0,9})|\d)\.((?:[1-9]\d{0,9})|\d))\r?\n*" +
                                  @"Size:(.+)\r?\n*" +
                                  @"Date:(.+)\r?\n*" +
                                  @"Url:(.+)\r?\n?$");
      }

      private UpdateUtility(string name, int size, Version version, DateTime publishDate, string downloadUrl) {
         m_sName = name;
         m_iSize = size;
         m_tPublishDate = publishDate;

         m_oVersion = version;
         m_sDownloadUrl = downloadUrl;
      }

      public string DownloadUrl {
         get {
            return m_sDownloadUrl;
         }
      }

      public string Name {
         get {
            return m_sName;
         }
      }

      public DateTime PublishDate {
         get {
            return m_tPublishDate;
         }
      }

      public int Size {
         get {
            return m_iSize;
         }
      }

      public Version Version {
         get {
            return m_oVersion;
         }
      }

      public static UpdateUtility GetUpdateInfo() {
         UpdateUtility version = null;
         string responseContent = null;

         string appName = Assembly.GetExecutingAssembly().GetName().Name;
         int i = appName.LastIndexOf('.');
         // Keeps only the text after the last dot, so Ralrozo.Win.SqlDataToScript becomes
         // SqlDataToScript; a name with no dot, or one ending in a dot, stays whole.
         if(i > 0 && i < appName.Length - 1) appName = appName.Substring(i + 1);

         var request = WebRequest.Create("http://www.software-updates.example/SoftwareUpdate.aspx?s=" + appName) as HttpWebRequest;
         request.UserAgent = "RalroZo Software Update";
         using(var response = request.GetResponse()) {
            if(request.HaveResponse) {
               using(StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding("gb2312")))
                  responseContent = reader.ReadToEnd();
            }
         }

         var match = m_oRegEx.Match(responseContent);
         if(match.Success) {
            version = new UpdateUtility(match.Groups[1].Value, 
                        Int32.Parse(match.Groups[7].Value), 
                        new Version(Int32.Parse(match.Groups[3].Value),Int32.Parse(match.Groups[4].Value),Int32.Parse(match.Groups[5].Value),Int32.Parse(match.Groups[6].Value)), 
                        Convert.ToDateTime(match.Groups[8].Value), 
                        new Uri(request.Address, match.Groups[9].Value).AbsoluteUri);
         }

         // Null when the reply didn't match the expected layout.
         return version;
      }
   }
}
