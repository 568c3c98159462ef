/*
 * Caches one page per page type and creates it on first request through its parameterless
 * constructor. Later requests reuse that same instance and whatever state it holds.
 */
using System;
using System.Collections.Generic;
using InstantApp.Views.Controls;
using Xamarin.Forms;

namespace InstantApp.Views {
    public static class Nav {
        static Dictionary<Type, Page> _pages = new Dictionary<Type, Page>();

        public static Page Get (Type pageType) {
            lock(_pages) {
                if (!_pages.ContainsKey (pageType))
                    _pages.Add (pageType, (Page)Activator.CreateInstance (pageType));
            }
            return _pages[pageType];
        }
    }
}
