/*
 * A phrase of a given type with an arbitrary context object.
 */
using System;

namespace Zennetia.GeoBase.Internationalization
{
    public struct PhraseReference
    {
        public string Type;
        public string Phrase;
        public object Context;
    }
}
