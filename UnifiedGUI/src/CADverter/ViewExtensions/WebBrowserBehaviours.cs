/*
 * Attached properties let a bound path string drive what a WPF WebBrowser shows. Setting
 * BindableSource, even to the value it already holds, calls RefreshContents. RefreshContents
 * navigates to existing .xml and .html files, renders other existing files as encoded text through
 * LoadTextFile, and otherwise shows the path string itself. LoadTextFile reads WordWrap when it
 * builds the page. Changing WordWrap re-renders the current file only when that file is a
 * plain-text one.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace UnifiedGUI.CADverter.ViewExtensions
{

    public static class WebBrowserBehaviours
    {
        /// <summary>
        /// Default is null. The coerce callback runs on every set, so binding the same path again
        /// still reloads the page.
        /// </summary>
        public static readonly DependencyProperty BindableSourceProperty =
            DependencyProperty.RegisterAttached("BindableSource", typeof(string), typeof(WebBrowserBehaviours),
             new UIPropertyMetadata(null, BindableSourcePropertyChanged, BindableSourceCoerceValue));

        public static readonly DependencyProperty WordWrapProperty =
            DependencyProperty.RegisterAttached("WordWrap", typeof(bool), typeof(WebBrowserBehaviours),
             new UIPropertyMetadata(false, WordWrapPropertyChanged));

        // Get the BindableSource attached property
        public static string GetBindableSource(DependencyObject obj)
        {
            return (string)obj.GetValue(BindableSourceProperty);
        }


        // Get the WordWrap attached property
        public static bool GetWordWrap(DependencyObject obj)
        {
            return (bool)obj.GetValue(WordWrapProperty);
        }


        // Set the BindableSource attached property
        public static void SetBindableSource(DependencyObject obj, object value)
        {
            obj.SetValue(BindableSourceProperty, value);
        }


        // Set the WordWrap attached property
        public static void SetWordWrap(DependencyObject obj, object value)
        {
            obj.SetValue(WordWrapProperty, value);
        }

        public static void BindableSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            // The callback can fire for any DependencyObject the property is attached to, and
            // owners that are not a WebBrowser are ignored.
            WebBrowser browser = o as WebBrowser;
            if (browser != null)
            {
                string uri = e.NewValue as string;
                RefreshContents(browser, uri);
            }
        }

        public static object BindableSourceCoerceValue(DependencyObject obj, object value)
        {
            WebBrowser browser = obj as WebBrowser;
            if (browser != null)
            {
                string property = GetBindableSource(obj);
                // WPF skips the changed callback when the new value equals the current one, so
                // this branch reloads an unchanged path. The null check keeps an unset property
                // from refreshing.
                if ((property != null) && (property == (value as string)))
                {
                    RefreshContents(browser, value as string);
                }
            }
            return value;
        }

        public static void WordWrapPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            string file = GetBindableSource(obj);
            // File.Exists is false for null or missing paths, so nothing is redrawn then. .xml and
            // .html pages are left alone because their rendering does not use the wrap style.
            if (File.Exists(file))
            {
                string extension = Path.GetExtension(file);
                if (!extension.Equals(".xml", StringComparison.OrdinalIgnoreCase) &&
                    !extension.Equals(".html", StringComparison.OrdinalIgnoreCase))
                {
                    LoadTextFile(obj, file);
                }
            }
        }

        private static void RefreshContents(WebBrowser browser, string uri)
        {
            // Null, empty or whitespace-only input shows a blank page.
            if (string.IsNullOrWhiteSpace(uri))
            {
                browser.NavigateToString("<html><body></body></html>");
            }
            else
            {
                bool navigated = false;
                try
                {
                    // navigated means a local file exists and was handed on. LoadTextFile reports
                    // its own errors, so only a failure here resets it, for example new Uri
                    // rejecting a relative name such as "out.xml".
                    navigated = File.Exists(uri);
                    if (navigated)
                    {
                        string extension = Path.GetExtension(uri);
                        if (extension.Equals(".xml", StringComparison.OrdinalIgnoreCase) ||
                            extension.Equals(".html", StringComparison.OrdinalIgnoreCase)
                            )
                        {
                            browser.Source = !string.IsNullOrEmpty(uri) ? new Uri(uri) : null;
                        }
                        else
                        {
                            LoadTextFile(browser, uri);
                        }
                    }
                }
                catch
                {
                    navigated = false;
                }

                // Example: a bound value of "C:\missing.txt" that is no file ends here and appears
                // as that encoded text inside a pre block.
                if (!navigated)
                {
                    // Otherwise show it in a basic html shell
                    string content = $"<html><body><pre>{WebUtility.HtmlEncode(uri)}</pre></body></html>";
                    browser.NavigateToString(content);
                }
            }
        }

        private static void LoadTextFile(DependencyObject obj, string file)
        {
            // Any exception while reading, such as from a missing or locked file, becomes an
            // encoded error page rather than reaching the caller.
            try
            {
                bool wordwrap = GetWordWrap(obj);

                // FileShare.ReadWrite allows opening a file that another process still holds open
                // for writing.
                using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader reader = new StreamReader(fs))
                {
                    // The whole file is HTML-encoded so markup in it shows literally, and
                    // break-word wrapping is added only when WordWrap is on.
                    string content = "<html><body><pre style=\"font-size:12px" +
                        (wordwrap ? ";word-wrap:break-word\">" : "\">") +
                        WebUtility.HtmlEncode(reader.ReadToEnd()) +
                        "</pre></body></html>";

                    (obj as WebBrowser).NavigateToString(content);
                }
            }
            catch (Exception e)
            {
                (obj as WebBrowser).NavigateToString(
                    $"<html><body><h1>Exception</h1><p>{WebUtility.HtmlEncode(e.Message)}</p></body></html>");
            }
        }
    }
}
