/*
 * Loads typefaces from the app assets at fonts/<name>.ttf and memoizes the result per name.
 * Failures are cached as None, so a missing font is tried and logged only once.
 */
using System;
using System.Collections.Generic;
using Android.Graphics;
using Zennetia.Navigation.Logging;
using static LanguageExt.Prelude;

namespace Zennetia.Navigation.Renderers.Android
{
    public static class FontCache
    {
        static readonly Dictionary<string, LanguageExt.Option<Typeface>> fontCache =
            new Dictionary<string, LanguageExt.Option<Typeface>>();

        public static LanguageExt.Option<Typeface> Get(string name)
        {
            LanguageExt.Option<Typeface> font = LanguageExt.Prelude.None;
            // A cache hit returns the stored Option, which may be None. For example, Get("Foo")
            // loads fonts/Foo.ttf on its first call only.
            if (!fontCache.TryGetValue(name, out font))
            {
                try
                {
                    font = Typeface.CreateFromAsset(global::Android.App.Application.Context.Assets,
                        $"fonts/{name}.ttf");
                }
                catch (Exception e)
                {
                    e.LogException(LogSeverity.Warning, $"FontCache.CreateFromAsset failed: {name}");
                }

                // Stores the font even when loading failed, keeping the initial None.
                fontCache.Add(name, font);
            }

            return font;
        }
    }
}
