/*
 * Holds JavaScript snippets kept as string.Format templates: {0} is a class name or id, {1} a
 * property name and {2} a value, and doubled braces become literal braces after formatting. Each
 * script's last expression is its result, so callers get back text such as "110,40" or "300 20".
 */
namespace TeltaNo
{
    public static class JavascriptResource
    {
        /// <summary>
        /// Returns width and height separated by a space; with no matching element, the if block
        /// yields no size text.
        /// </summary>
        public const string GetElementSizeByClassName = "var te=document.getElementsByClassName('{0}')[0];if(te!=null){{te.offsetWidth+' '+te.offsetHeight}}";
        public const string GetElementSizeById = "var te=document.getElementById('{0}');te.offsetWidth+' '+te.offsetHeight";
        public const string GetHtml = "document.documentElement.outerHTML;";
        /// <summary>
        /// Sums offsetLeft and offsetTop up the offsetParent chain, using only the first class
        /// match. An element at 10 inside a parent at 100 therefore reports 110.
        /// </summary>
        public const string GetLocaltionByClassName = "var className='{0}';var o=document.getElementsByClassName(className);o=o[0];oLeft=o.offsetLeft;oTop=o.offsetTop;while(o.offsetParent!=null){{oParent=o.offsetParent;oLeft+=oParent.offsetLeft;oTop+=oParent.offsetTop;o=oParent}}oLeft+','+oTop";
        public const string GetLocaltionById = "var elementId='{0}';var o=document.getElementById(elementId);oLeft=o.offsetLeft;oTop=o.offsetTop;while(o.offsetParent!=null){{oParent=o.offsetParent;oLeft+=oParent.offsetLeft;oTop+=oParent.offsetTop;o=oParent}}oLeft+','+oTop";
        public const string GetPropertyByClassName = "var o=document.getElementsByClassName('{0}')[0];if(o!=null)o.{1};else{{''}}";
        public const string GetPropertyById = "var o=document.getElementById('{0}');if(o!=null)o.{1};else{{''}}";
        /// <summary>
        /// Returns true after assigning and false when nothing matches.
        /// </summary>
        public const string SetPropertyByClassName = "var o=document.getElementsByClassName('{0}');o=o[0];if(o!=null){{o.{1}='{2}';true}}else{{false}}";
        public const string SetPropertyById = "var o=document.getElementById('{0}');if(o!=null){{o.{1}='{2}';true}}else{{false}}";
        /// <summary>
        /// Has single braces and no placeholders, so it runs as is and is never formatted. It
        /// defines getElementsByClassName only when absent, keeping elements that match every class
        /// in the list.
        /// </summary>
        public const string WebbrowserGetElementsByClassName = "if (!document.getElementsByClassName) { document.getElementsByClassName = function (searchClass, node, tag) { var result = new Array; node = node || document; tag = tag || '*'; var classes = searchClass.split(' '), elements = (tag === '*' && node.all) ? node.all : node.getElementsByTagName(tag), patterns = [], current, match; var i = classes.length; while (--i >= 0) { patterns.push(new RegExp('(^|\\\\s)' + classes[i] + '(\\\\s|$)')); } var j = elements.length; while (--j >= 0) { current = elements[j]; match = false; for (var k = 0, kl = patterns.length; k < kl; k++) { match = patterns[k].test(current.className); if (!match) { break; } } if (match) { result.push(current); } } return result; };} ";
    }
}
