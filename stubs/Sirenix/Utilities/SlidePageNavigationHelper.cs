// Stand-in for Odin Inspector's SlidePageNavigationHelper<T>: a stack of pages with breadcrumb navigation, as text.
using System.Collections.Generic;
using System.Linq;
using Sirenix.OdinInspector.Editor;
using UnityEngine;

namespace Sirenix.Utilities.Editor
{
    public class SlidePageNavigationHelper<T>
    {
        readonly List<Page> pages = new List<Page>();

        public class Page
        {
            internal bool IsCurrent;

            public T Value { get; internal set; }
            public string Name { get; internal set; }

            /// <summary>True for the page being shown (the last pushed); draw it, then call EndPage.</summary>
            public bool BeginPage()
            {
                GUILayout.BeginVertical();
                return IsCurrent;
            }

            public void EndPage()
            {
                GUILayout.EndVertical();
            }
        }

        /// <summary>A snapshot of the pages, so navigating while drawing is safe.</summary>
        public IEnumerable<Page> EnumeratePages => pages.ToList();

        public void PushPage(T obj, string name)
        {
            foreach (var page in pages)
                page.IsCurrent = false;
            pages.Add(new Page { Value = obj, Name = name, IsCurrent = true });
        }

        /// <summary>The breadcrumb line ("Overview > Sub Page") and a "[< Name]" button for each earlier page, which goes back to it.</summary>
        public void DrawPageNavigation(Rect rect)
        {
            OdinControls.Label(string.Join(" > ", pages.Select(p => p.Name)));
            for (var i = 0; i < pages.Count - 1; i++)
            {
                if (OdinControls.Button("< " + pages[i].Name))
                {
                    pages.RemoveRange(i + 1, pages.Count - i - 1);
                    pages[i].IsCurrent = true;
                    break;
                }
            }
        }

        public void BeginGroup()
        {
            GUILayout.BeginVertical();
        }

        public void EndGroup()
        {
            GUILayout.EndVertical();
        }
    }
}
