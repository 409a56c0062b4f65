/*
 * Walks the Xamarin.Forms element tree in both directions. GetParent climbs Parent links to the
 * nearest element of type T, starting with the element itself, and returns null when the root is
 * passed without a match. GetChildren descends through reflection, following a Content property
 * when the type has one and otherwise a Children collection.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace CRM.Helpers
{
    public static class VisualTreeHelper
    {
        public static T GetParent<T>(this Element element) where T : Element
        {
            if (element is T)
                return element as T;

            if (element.Parent != null)
                return element.Parent.GetParent<T>();

            return null;
        }

        /// <summary>
        /// Lazy and depth-first, yielding each parent before its children; the starting element
        /// itself is never yielded. A type with a Content property is treated as having a single
        /// child even when that content is null, and in that case nothing is returned.
        /// </summary>
        public static IEnumerable<T> GetChildren<T>(this Element element, string propertyName = null) where T : Element
        {
            var p = element.GetType().GetRuntimeProperties();
            var c = p.FirstOrDefault(w => w.Name == "Content");
            if (c != null)
            {
                Element content = c.GetValue(element) as Element;
                if (content != null)
                {
                    if (content is T)
                        yield return content as T;

                    foreach (T child in content.GetChildren<T>())
                        yield return child;
                }
            }
            else
            {
                var e = p.FirstOrDefault(w => w.Name == "Children");
                if (e != null)
                {
                    var children = e.GetValue(element) as IEnumerable;
                    foreach (var child in children)
                    {
                        Element content = child as Element;
                        if (content != null)
                        {
                            if (content is T)
                                yield return content as T;

                            foreach (T childElement in content.GetChildren<T>())
                                yield return childElement;
                        }
                    }
                }
            }
        }
    }
}
