/*
 * Holds the text of a web service reply together with its last-modified time. Empty pairs an empty
 * string with DateTime.MinValue.
 */
using System;

namespace CalteRia
{
    public struct WebServiceResponse
    {
        public static WebServiceResponse Empty = new WebServiceResponse
        {
            Text = string.Empty,
            LastModified = DateTime.MinValue
        };

        public string Text;
        public DateTime LastModified;

        public WebServiceResponse(string text, DateTime lastModified)
        {
            Text = text;
            LastModified = lastModified;
        }
    }
}
