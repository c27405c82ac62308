/*
 * Adds an attached Html property to WebBrowser so HTML text can be bound; each change to the value
 * makes the browser display that string.
 */
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.ViewExtensions
{
    public class BrowserBehaviour
    {
        [AttachedPropertyBrowsableForType(typeof(WebBrowser))]
        public static string GetHtml(WebBrowser d)
        {
            return (string)d.GetValue(HtmlProperty);
        }

        public static void SetHtml(WebBrowser d, string value)
        {
            d.SetValue(HtmlProperty, value);
        }

        public static readonly DependencyProperty HtmlProperty =
            DependencyProperty.RegisterAttached("Html", typeof(string), typeof(BrowserBehaviour), new FrameworkPropertyMetadata(OnHtmlChanged));

        static void OnHtmlChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            WebBrowser webBrowser = dependencyObject as WebBrowser;
            // Only WebBrowser targets react; a null or empty value navigates to about:blank, and
            // any other string is rendered directly through NavigateToString.
            if (webBrowser != null)
                if (string.IsNullOrEmpty(e.NewValue as string))
                    webBrowser.Navigate("about:blank");
                else
                    webBrowser.NavigateToString(e.NewValue as string);
        }
    }
}
