/*
 * Builds an HTML page as a string by filling a template's {title}, {header} and {message}
 * placeholders with the title, generated stylesheet links plus extra header lines, and the inner
 * HTML. The template comes from the "template/" folder, or a built-in page is used when it is
 * missing. When CacheName is non-empty and a "cache/" folder exists, the finished page is saved
 * there under that name and later returned from the file instead of being rebuilt.
 */
using System.IO;
using System.Collections.Generic;
namespace System.Net.ApiService
{
    public class html_response
    {
        protected string _title;
        /// <summary>
        /// An empty name turns caching off (see AllowCache), so the one-argument constructor never
        /// caches.
        /// </summary>
        protected string _cacheName = "";
        /// <summary>
        /// Looked up under the relative "template/" folder, which resolves against the process
        /// working directory.
        /// </summary>
        protected string _template = "main.html";

        protected List<string> _css = new List<string>();
        protected List<string> _headers = new List<string>();
        protected string _innerHtml = "";

        public html_response(string Title)
        {
            _title = Title;
        }
        public html_response(string Title, string CacheName)
        {
            _title = Title;
            _cacheName = CacheName;
        }
        public html_response(string Title, string Template, string CacheName)
        {
            _title = Title;
            _template = Template;
            _cacheName = CacheName;
        }

        public List<string> CSS_Files
        {
            get{ return _css; }
        }
        public string InnerHtml
        {
            set{ _innerHtml = value; }
            get{ return _innerHtml; }
        }

        public List<string> HeaderLines
        {
            get {return _headers;}
        }
        public string Title
        {
            get{ return _title; }
            set{ _title = value; }
        }
        public string Template
        {
            get{ return _template; }
            set{ _template = value;}
        }
        public bool AllowCache
        {
            get { return _cacheName != ""; }
        }
        public string CacheName
        {
            get { return _cacheName; }
            set { _cacheName = value; }
        }

        public override string ToString()
        {
            return getHtml();
        }

        protected string getHtml()
        {
            // A cached page is returned before any replacement, so later changes to Title,
            // InnerHtml, CSS_Files or HeaderLines do not show until that cache file is removed.
            if (Directory.Exists("cache/") && AllowCache && File.Exists("cache/"+_cacheName))
            {
                Diagnostics.Debug.WriteLine("Read from Cache: 'cache/"+_cacheName);
                return File.ReadAllText("cache/"+_cacheName);
            }
            Diagnostics.Debug.WriteLine("Get Template");
            string output = getTemplate();
            // Replacements run in order, so a "{header}" or "{message}" inside the title text is
            // replaced by the later calls too.
            output = output.Replace("{title}", _title);
            output = output.Replace("{header}", getHeader());
            output = output.Replace("{message}", getBody());

            // The cache folder is never created here; without it nothing is written.
            if(AllowCache && Directory.Exists("cache/"))
            {
                File.WriteAllText("cache/"+_cacheName, output);
            }

            return output;
        }
        protected string getBody()
        {
            return _innerHtml;
        }
        protected string getHeader()
        {
            string output = "";
            output += getCSS();
            output += getHeaderLines();
            return output;
        }

        protected string getCSS()
        {
            string tmp = "";
            if (_css.Count > 0)
            {
                foreach (string cssf in _css)
                {
                    // Each name is prefixed with "css/", so "site.css" becomes
                    // href='css/site.css'.
                    tmp += "    <link rel='stylesheet' href='css/"+cssf+"' type='text/css'>\n";
                }
            }
            return tmp;
        }
        protected string getHeaderLines()
        {
            string tmp = "";
            if (_headers.Count > 0)
            {
                foreach (string hline in _headers)
                {
                    tmp += "    "+hline+"\n";
                }
            }
            return tmp;
        }
        protected string getTemplate()
        {
            if (Directory.Exists("template/") && File.Exists("template/"+_template) && _template != "")
            {
                return File.ReadAllText("template/"+_template);
            }
            // Used when the folder or file is missing or Template is empty; it has the same three
            // placeholders.
            return "<!DOCTYPE html>\n<head><title>{title}</title>{header}</head><body>{message}</body></html>";
        }
    }
}
